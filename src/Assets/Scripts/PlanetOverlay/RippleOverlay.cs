/*
 * Adds a screen-space ripple and flare to the camera this component sits on. Init must run first:
 * it clones two materials and attaches a full-screen blit of each to the camera through its own
 * command buffer. Update projects the target world positions into 0–1 screen coordinates on each
 * frame and passes them to both shaders. Unless paused, the component destroys itself after
 * duration, and OnDestroy detaches the buffers and frees the cloned materials.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class RippleOverlay : MonoBehaviour {
	public float duration = 5f;
	public Vector3 targetPosition0;
	public Vector3 targetPosition1;

	public float radius0 = 0.35f;
	public float radius1 = 0.35f;

	public bool doubleRipple = false;

	protected Material rippleMat;
	protected Material flareMat;
	protected float mTime;
	protected float mPauseTime;
	protected bool mPaused;

	protected CommandBuffer _buffer;
	protected CommandBuffer _flareBuffer;
	
	protected Camera mCam;

	public void SetShellColor(Color col, Color col1) {
		flareMat.SetColor("_shellCol", col);
		flareMat.SetColor("_shellCol1", col1);
	}

	/// <summary>
	/// Intensity follows half a sine wave over duration: it is 0 at the start, peaks halfway and
	/// returns to 0 at the end. For example, with duration 5 and 1.25 s elapsed, fac is sin(π/4) ≈
	/// 0.71.
	/// </summary>
	public void SetIntensity(float power0, float power1) {
		var diff = Time.time - mTime;
		var mag = (diff) / duration;
		var fac = Mathf.Sin(Mathf.PI * Mathf.Clamp01(mag));
		rippleMat.SetFloat("_intensity", power0 * fac);
		rippleMat.SetFloat("_intensity1", power1 * fac);
		flareMat.SetFloat("_intensity", power0 * fac);
		flareMat.SetFloat("_intensity1", power1 * fac);
	}

	public void Init() {
		rippleMat = new Material(Resources.Load<Material>("Material/RippleOverlay"));
		flareMat = new Material(Resources.Load<Material>("Material/FlareOverlay"));

		mTime = Time.time;
		_buffer = new CommandBuffer { name = "RippleOverlay" };
		_buffer.Blit(null, BuiltinRenderTextureType.CameraTarget, rippleMat);

		_flareBuffer = new CommandBuffer { name = "FlareOverlay" };
		_flareBuffer.Blit(null, BuiltinRenderTextureType.CameraTarget, flareMat);

		mCam = GetComponent<Camera>();
		// The ripple is drawn after opaque geometry, and the flare is drawn before the opaque
		// image effects.
		mCam.AddCommandBuffer(CameraEvent.AfterForwardOpaque, _buffer);
		mCam.AddCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, _flareBuffer);
	}

	private void OnDestroy() {
		mCam.RemoveCommandBuffer(CameraEvent.AfterForwardOpaque, _buffer);
		mCam.RemoveCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, _flareBuffer);
		_flareBuffer.Release();
		_buffer.Release();
		Destroy(rippleMat);
		Destroy(flareMat);
	}

	public void Pause() {
		mPauseTime = Time.time;
		mPaused = true;
	}

	public void Resume() {
		// Resume moves the start time forward by the length of the pause, so the paused interval
		// does not count toward duration.
		mTime += (Time.time - mPauseTime);
		mPaused = false;
	}

	private void Update () {
		if (!mPaused) {
			var mag = (Time.time - mTime) / duration;
			if (mag > 1) GameObject.Destroy(this);
		}

		var pos = mCam.WorldToScreenPoint(targetPosition0);
		// Dividing by the screen size gives 0–1 coordinates. The Vector2 converts to a Vector3
		// whose z is 0, so z is set to 0.
		pos.Scale(new Vector2(1f / Screen.width, 1f / Screen.height));

		rippleMat.SetVector("_position", pos);
		flareMat.SetVector("_position", new Vector3(pos.x, pos.y, radius0));
		
		if (doubleRipple) {
			pos = mCam.WorldToScreenPoint(targetPosition1);
			pos.Scale(new Vector2(1f / Screen.width, 1f / Screen.height));
			// The third component tells the shaders whether the second ripple is active. When
			// doubleRipple is off, the first position is repeated with a flag of 0.
			rippleMat.SetVector("_position1", new Vector3(pos.x, pos.y, 1));
			flareMat.SetVector("_position1", new Vector4(pos.x, pos.y, 1, radius1));
		}
		else {
			rippleMat.SetVector("_position1", new Vector3(pos.x, pos.y, 0));
			flareMat.SetVector("_position1", new Vector4(pos.x, pos.y, 0, radius1));
		}
	}
}
