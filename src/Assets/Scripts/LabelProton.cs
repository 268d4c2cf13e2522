/*
 * Shows a three-particle diagram with proton, neutron and electron labels in front of the follow
 * camera, fading in and out over three seconds. Awake records a fixed centroid 0.3 units ahead of
 * the camera, spreads three points 120 degrees apart around it, and attaches a command buffer that
 * draws them procedurally with a shared material. Each LateUpdate rotates and jitters the points,
 * moves the labels onto them and uploads the points to the material's "_buffer" array. OnDestroy
 * removes the labels and releases the buffer.
 */
using UnityEngine;
using UnityEngine.Rendering;

public sealed class LabelProton : BaseLabel
{
	private LabelHelper _protonLabel;
	private LabelHelper _neutronLabel;
	private LabelHelper _electronLabel;

	private float _time;
	private float _angle;
	/// <summary>
	/// One entry per particle, in the order proton, neutron, electron; xyz is the world position
	/// and w carries the current opacity to the shader.
	/// </summary>
	private Vector4[] _position;
	private Vector3 _centroid;
	/// <summary>
	/// Base orbit radius per particle; the third point (electron) sits twice as far out as the
	/// other two.
	/// </summary>
	private float[] _radius;

	protected override void Awake()
	{
		base.Awake();

		_material		= UnityEngine.Resources.Load<Material>("Material/LabelParticleAndroid");

		_buffer			= new CommandBuffer();
		_buffer.name	= "LabelProton";

		// Each draw is 6 vertices as two triangles, one quad per instance: pass 3 draws one
		// instance and pass 0 draws two.
		_buffer.DrawProcedural(Matrix4x4.identity,_material,3,MeshTopology.Triangles,6,1);
		_buffer.DrawProcedural(Matrix4x4.identity,_material,0,MeshTopology.Triangles,6,2);

		_camera.AddCommandBuffer(CameraEvent.AfterForwardAlpha,_buffer);

		_protonLabel   = Singleton<LabelFactory> .Instance.CreateIndependentLabel(_singleLabel,"TapInteractionProton",OffsetMode.TopRight);
		_neutronLabel  = Singleton<LabelFactory> .Instance.CreateIndependentLabel(_singleLabel,"TapInteractionNeutron",OffsetMode.TopRight);
		_electronLabel = Singleton<LabelFactory> .Instance.CreateIndependentLabel(_singleLabel,"TapInteractionElectron",OffsetMode.TopRight);

		_time = TimerEventListener.GetElapsedSeconds();

		Transform cameraTransform = _followCamera.transform;
		// The centroid is fixed here and never follows the camera afterwards; only the plane the
		// points lie in is taken from the camera's current axes.
		_centroid = cameraTransform.position + 0.3f*cameraTransform.forward;

		Vector3 up    = cameraTransform.up;
		Vector3 right = cameraTransform.right;

		// A random starting phase so the triangle's orientation differs each time the label is
		// created.
		_angle  = 2.0f*Mathf.PI*Random.value;

		float angle = _angle;

		_position = new Vector4[3];
		_radius   = new float[3];

		_radius[0] = 0.04f;
		_radius[1] = 0.04f;
		_radius[2] = 0.08f;

		for(int i=0;i<3;i++)
		{
			// Points lie in the camera's right/up plane, so the ring always faces the viewer.
			Vector3 direction = Vector3.Normalize(Mathf.Cos(angle)*right + Mathf.Sin(angle)*up);
			Vector3 p = _centroid + _radius[i]*direction;

			// w starts at 0 so nothing is visible before the first Process call sets the opacity.
			_position[i] = new Vector4(p.x,p.y,p.z,0.0f);
			angle       += 2.0f*Mathf.PI/3.0f;
		}

		_material.SetInt("_baseIdx",3);
		_material.SetFloat("_starSize",3.0f);
		_material.SetFloat("_electronSize",0.005f);
		_material.SetVectorArray("_buffer",_position);
	}

	private void OnDestroy()
	{
		Singleton<LabelFactory>.Instance.DestroyLabel(_protonLabel);
		Singleton<LabelFactory>.Instance.DestroyLabel(_neutronLabel);
		Singleton<LabelFactory>.Instance.DestroyLabel(_electronLabel);
		UnityEngine.Object.Destroy(_protonLabel.gameObject);
		UnityEngine.Object.Destroy(_neutronLabel.gameObject);
		UnityEngine.Object.Destroy(_electronLabel.gameObject);

		_buffer.Release();
		_buffer = null;
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();

		Process();
	}

	private void Process()
	{
		float elapsedTime = TimerEventListener.GetElapsedSeconds();

		// Progress goes from 0 to 1 over three seconds, then stays at 1.
		float progress = Mathf.Clamp01((elapsedTime-_time)/3.0f);
		// sin(pi*progress) peaks at 1.5 s and returns to 0 at 3 s; for example progress 0.25 gives
		// sqrt(0.707) ≈ 0.84. The Max keeps Sqrt from a tiny negative sine at progress 1.
		float opacity = Mathf.Sqrt(Mathf.Max(0.0f,Mathf.Sin(Mathf.PI*progress)));

		_protonLabel  .SetTransparency(opacity);
		_neutronLabel .SetTransparency(opacity);
		_electronLabel.SetTransparency(opacity);

		Transform cameraTransform = _followCamera.transform;

		Vector3 up    = cameraTransform.up;
		Vector3 right = cameraTransform.right;

		// Advances 0.1π radians per second, one full turn every 20 seconds.
		_angle += 0.1f*Mathf.PI*Time.deltaTime;

		float angle = _angle;

		for(int j=0;j<3;j++)
		{
			Vector3 direction = Vector3.Normalize(Mathf.Cos(angle)*right + Mathf.Sin(angle)*up);
			// Radius is 0.02 plus noise scaled by (base - 0.01): about 0.02 to 0.05 for the first
			// two points and 0.02 to 0.09 for the third. The 5*j time offset keeps the three noise
			// tracks apart.
			Vector3 p = _centroid + (0.02f + (_radius[j]-0.01f)*Mathf.PerlinNoise(angle,Time.time+5.0f*j))*direction;

			_position[j] = new Vector4(p.x,p.y,p.z,opacity);
			angle       += 2.0f*Mathf.PI/3.0f;
		}

		_protonLabel  .UpdatePosition(_position[0],0.5f);
		_neutronLabel .UpdatePosition(_position[1],0.5f);
		_electronLabel.UpdatePosition(_position[2],0.5f);

		_material.SetVectorArray("_buffer",_position);
	}
}
