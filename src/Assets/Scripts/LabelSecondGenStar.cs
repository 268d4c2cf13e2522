/*
 * Labels the second-generation star and its protoplanetary disk, fading both labels in and out
 * over three seconds. Awake finds the star actor, saves its layer, moves the star's hierarchy to
 * the "Interaction" layer and swaps its command buffer between two cameras; OnDestroy restores the
 * layer and makes the swap in the opposite direction. LateUpdate moves the labels with the star
 * each frame until the component is destroyed.
 */
using UnityEngine;

public sealed class LabelSecondGenStar : BaseLabel
{
	private LabelHelper _sunLabel;
	private LabelHelper _protoDiskLabel;

	private float _time;
	private float _angle;

	/// <summary>
	/// The star's own layer at Awake, restored onto the whole hierarchy in OnDestroy.
	/// </summary>
	private int _lastLayer;
	private SecondGenStar _star;
	/// <summary>
	/// Set first in OnDestroy so that LateUpdate does nothing once teardown has begun.
	/// </summary>
	private bool _destroyed;

	protected override void Awake()
	{
		base.Awake();

		_sunLabel      = Singleton<LabelFactory>.Instance.CreateIndependentLabel(_singleLabel,"ARLabelSecondGenStar",OffsetMode.TopRight);
		_protoDiskLabel = Singleton<LabelFactory>.Instance.CreateIndependentLabel(_singleLabel,"ARLabelProtoDisk",OffsetMode.BottomRight);

		_time = TimerEventListener.GetElapsedSeconds();

		_star      = ActorPool.FindActor<SecondGenStar>() as SecondGenStar;
		_lastLayer = _star.gameObject.layer;

		// The argument order is reversed in OnDestroy, which undoes this move.
		_star.addCommandBufferToLayer(_camera,_followCamera);

		int layer = LayerMask.NameToLayer("Interaction");

		SetLayerRecursive(_star.transform,layer);
	}

	/// <summary>
	/// Sets the layer depth-first on the target and every descendant, so children rendered by layer
	/// switch along with the root.
	/// </summary>
	private static void SetLayerRecursive(Transform target,int layer)
	{
		target.gameObject.layer = layer;

		for(int i=0, n=target.childCount;i<n;i++) SetLayerRecursive(target.GetChild(i),layer);
	}

	private void OnDestroy()
	{
		_destroyed = true;

		SetLayerRecursive(_star.transform,_lastLayer);

		_star.addCommandBufferToLayer(_followCamera,_camera);

		Singleton<LabelFactory>.Instance.DestroyLabel(_sunLabel);
		Singleton<LabelFactory>.Instance.DestroyLabel(_protoDiskLabel);

		UnityEngine.Object.Destroy(_sunLabel .gameObject);
		UnityEngine.Object.Destroy(_protoDiskLabel.gameObject);
	}

	protected override void LateUpdate()
	{
		if(_destroyed) return;

		base.LateUpdate();

		Process();
	}

	private void Process()
	{
		float elapsedTime = TimerEventListener.GetElapsedSeconds();

		// Opacity rises from 0 to 1 at 1.5 s and returns to 0 at 3 s, then stays 0.
		float progress = Mathf.Clamp01((elapsedTime-_time)/3.0f);
		float opacity = Mathf.Sqrt(Mathf.Max(0.0f,Mathf.Sin(Mathf.PI*progress)));

		_sunLabel.SetTransparency(opacity);
		_protoDiskLabel.SetTransparency(opacity);

		Transform cameraTransform = _followCamera.transform;

		Vector3 up    = cameraTransform.up;
		Vector3 right = cameraTransform.right;

		_sunLabel.UpdatePosition(_star.transform.position,1.0f);
		// The disk label sits 0.15 to the left and 0.02 below the star, using the camera axes of
		// the current frame.
		_protoDiskLabel.UpdatePosition(_star.transform.position - 0.15f*right - 0.02f*up,1.0f);
	}
}
