/*
 * Shows three quarks joined by a gluon line, with a quark label and a gluon label, in front of the
 * follow camera and fading in and out over three seconds. Awake fixes a centroid 0.3 units ahead
 * of the camera, places three points 120 degrees apart and two gluon end points, sets the material
 * parameters and attaches a command buffer with three procedural draws. Each LateUpdate jitters
 * the quark distances, updates both labels, and pushes the positions, gluon time and opacity to
 * the material.
 */
using UnityEngine;
using UnityEngine.Rendering;

public sealed class LabelQuark : BaseLabel
{
	private LabelHelper _quarkLabel;
	private LabelHelper _gluonLabel;

	private float _time;
	private float _angle;
	private Vector4[] _position;
	private Vector3 _centroid;
	/// <summary>
	/// Gluon end points, computed once from the camera axes at Awake and then never moved.
	/// </summary>
	private Vector3 _position0;
	private Vector3 _position1;

	protected override void Awake()
	{
		base.Awake();

		_material		= UnityEngine.Resources.Load<Material>("Material/LabelParticleAndroid");

		_buffer			= new CommandBuffer();
		_buffer.name	= "LabelQuark";

		// Six vertices per instance: pass 1 and pass 0 each draw three instances, one per quark,
		// and pass 2 draws one.
		_buffer.DrawProcedural(Matrix4x4.identity,_material,1,MeshTopology.Triangles,6,3);
		_buffer.DrawProcedural(Matrix4x4.identity,_material,0,MeshTopology.Triangles,6,3);
		_buffer.DrawProcedural(Matrix4x4.identity,_material,2,MeshTopology.Triangles,6,1);

		_camera.AddCommandBuffer(CameraEvent.AfterForwardAlpha,_buffer);

		_quarkLabel = Singleton<LabelFactory>.Instance.CreateIndependentLabel(_tripleLabel,"TapInteractionQuark",OffsetMode.TopRight);
		_gluonLabel = Singleton<LabelFactory>.Instance.CreateIndependentLabel(_singleLabel,"TapInteractionGluon",OffsetMode.BottomRight);

		_time = TimerEventListener.GetElapsedSeconds();

		Transform cameraTransform = _followCamera.transform;
		_centroid = cameraTransform.position + 0.3f*cameraTransform.forward;

		Vector3 up    = cameraTransform.up;
		Vector3 right = cameraTransform.right;

		// Start angle lies between 0.35 and 0.45 turns (126° to 162°); unlike the proton label, it
		// never changes afterwards.
		_angle  = 2.0f*Mathf.PI*(0.35f + 0.1f*Random.value);

		float angle = _angle;

		_position = new Vector4[3];

		for(int i=0;i<3;i++)
		{
			Vector3 direction = Vector3.Normalize(Mathf.Cos(angle)*right + Mathf.Sin(angle)*up);
			Vector3 p = _centroid + 0.04f*direction;

			// w is 0 until Process writes the opacity, so the points start invisible.
			_position[i] = new Vector4(p.x,p.y,p.z,0.0f);
			angle       += 2.0f*Mathf.PI/3.0f;
		}

		// Above the centroid by 0.12; the second end point is 0.06 up and 0.16 to the left.
		_position0 = _centroid + 0.120f*up;
		_position1 = _centroid + 0.060f*up - 0.16f*right;

		_material.SetInt("_baseIdx",0);
		_material.SetFloat("_starSize",3.0f);
		_material.SetVectorArray("_buffer",_position);
		_material.SetFloat("_gluonTime",Time.time);
		// 96 screen pixels as a fraction of the canvas height; for example, scale 1 and height
		// 1920 give 0.05. The line width below uses the same formula for one pixel.
		_material.SetFloat("_gluonHeight",96.0f/(Singleton<LabelFactory>.Instance.GetCanvasScale()*Screen.height));
		_material.SetFloat("_gluonAlpha",1.0f);
		_material.SetVector("_position0",_position0);
		_material.SetVector("_position1",_position1);
		_material.SetVector("_centroid" ,_centroid );
		_material.SetFloat("_lineWidth",1.0f/(Singleton<LabelFactory>.Instance.GetCanvasScale()*Screen.height));
	}

	private void OnDestroy()
	{
		Singleton<LabelFactory>.Instance.DestroyLabel(_quarkLabel);
		Singleton<LabelFactory>.Instance.DestroyLabel(_gluonLabel);
		UnityEngine.Object.Destroy(_quarkLabel.gameObject);
		UnityEngine.Object.Destroy(_gluonLabel.gameObject);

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

		// Same three-second fade as the other labels: opacity rises to 1 at 1.5 s and falls back
		// to 0 at 3 s, and the Max guards Sqrt against a slightly negative sine.
		float progress = Mathf.Clamp01((elapsedTime-_time)/3.0f);
		float opacity = Mathf.Sqrt(Mathf.Max(0.0f,Mathf.Sin(Mathf.PI*progress)));

		_quarkLabel .SetTransparency(opacity);
		_gluonLabel.SetTransparency(opacity);

		Transform cameraTransform = _followCamera.transform;

		Vector3 up    = cameraTransform.up;
		Vector3 right = cameraTransform.right;

		float angle = _angle;

		for(int j=0;j<3;j++)
		{
			Vector3 direction = Vector3.Normalize(Mathf.Cos(angle)*right + Mathf.Sin(angle)*up);
			// Distance from the centroid varies between 0.02 and 0.05 with Perlin noise; each
			// quark uses a separate time offset of 5*j.
			Vector3 p = _centroid + (0.02f + 0.03f*Mathf.PerlinNoise(angle,Time.time+5.0f*j))*direction;

			_position[j] = new Vector4(p.x,p.y,p.z,opacity);
			angle       += 2.0f*Mathf.PI/3.0f;
		}

		// The triple label receives the centroid plus all three quark positions.
		_quarkLabel.UpdatePosition(_centroid,_position[0],_position[1],_position[2],0.5f);
		// Midpoint of the gluon end points, which is centroid + 0.09 up - 0.08 right in Awake's
		// camera axes.
		_gluonLabel.UpdatePosition((_position0 + _position1)/2.0f,0.5f);

		_material.SetVectorArray("_buffer",_position);
		_material.SetFloat("_gluonTime",Time.time);
		_material.SetFloat("_gluonAlpha",opacity);
	}
}
