/*
 * Fades the camera image toward a two-colour look by blitting the camera target through a material
 * after image effects. Awake loads the material, builds the command buffer and starts disabled.
 * OnEnable and OnDisable attach and detach the buffer, and _bufferAdded keeps it from being added
 * or removed twice. Update ramps the material's effect value over 0.4 seconds toward mTargetEffect
 * and disables the component once the value reaches 0, which detaches the buffer.
 */
using UnityEngine;

using UnityEngine.Rendering;

public class Blackwhite : Actor {

	protected Material mBWMat;
	protected float mEffect;
	protected float mTargetEffect;
	protected float mTime;
	protected CommandBuffer _buffer;
	protected bool _bufferAdded;

	public Color brightColor = Color.white;
	public Color darkColor = Color.black;

	public Blackwhite() {
		
	}

	void Awake() {
		// Starting disabled keeps the buffer off the camera until enableEffect or Pause enables
		// the component.
		this.enabled = false;
		mBWMat = Resources.Load<Material>("Material/Blackwhite");

		// Setup buffer to apply the black-white effect using the BW material
		_buffer = new CommandBuffer();
		_buffer.name = "BlackWhiteEffect";
		_buffer.Blit (null, BuiltinRenderTextureType.CameraTarget, mBWMat);
	}

	void OnEnable() {
		if (_buffer != null && !_bufferAdded) {
			this.GetComponent<Camera>().AddCommandBuffer( CameraEvent.AfterImageEffects, _buffer);
			_bufferAdded = true;
		}
	}

	void OnDisable() {
		if (_buffer != null && _bufferAdded) {
			this.GetComponent<Camera>().RemoveCommandBuffer( CameraEvent.AfterImageEffects, _buffer);
			_bufferAdded = false;
		}
	}

	void OnDestroy() {
		if (_buffer != null) {
			if( _bufferAdded) {
				this.GetComponent<Camera>().RemoveCommandBuffer( CameraEvent.AfterImageEffects, _buffer);
			}
			_buffer.Release();
		}

	}

	void Update() {
		// rat goes from 0 to 1 over 0.4 s after mTime. For example, 0.2 s after enableEffect,
		// mEffect is 0.5. When disabling, mEffect is 1 minus rat and reaches 0 at 0.4 s, which
		// disables the component.
		float rat = Mathf.Clamp01((Time.time- mTime)/0.4f);
		mEffect = (mTargetEffect>0.5f) ? rat : 1f-rat;

		mBWMat.SetFloat("_effectScalar", mEffect);
		if(mEffect <= 0f)
			this.enabled = false;

		mBWMat.SetColor("_brightShade", brightColor);
		mBWMat.SetColor("_darkShade", darkColor);
	}

	//******************** Interface - Blackwhite ********************//
	public void enableEffect() {
		mTargetEffect = 1f;
		this.enabled = true;

		mTime = Time.time;
	}

	public void disableEffectImmediately() {
		this.enabled = false;
		mTargetEffect = 0f;
		// Moving mTime back 0.4 s makes rat 1, so any later Update computes mEffect as 0.
		mTime = Time.time - 0.4f;
	}

	public bool IsDisabling() {
		return mTargetEffect < 0.5f;
	}

	public void disableEffect() {
		mTargetEffect = 0f;

		mTime = Time.time;
	}

	//******************** Uncategorized Methods - Blackwhite ********************//
	public override string GetActorName() {
		return "BlackwhiteEffect";
	}

	public override void DestroyActor() {
		Destroy(this);
	}

	// === Common methods from Actor class ===
	public override void Pause(string parameters, TimeLineEventData e) {
		// Pause shows the full effect and Resume only lowers the target; neither call resets
		// mTime.
		this.enabled = true;
		mTargetEffect = 1f;
	}

	public override void Resume(string parameters, TimeLineEventData e) {
		mTargetEffect = 0f;
	}

}
