using System;
using UnityEngine;

/// <summary>
/// Sits on the Earth of the solar system. Once enabled it turns the Earth, after a delay,
/// until the user's location pin faces the viewer; afterwards the user may spin the Earth
/// with a horizontal swipe (until the timeline disables it). A spin ring is drawn around
/// the Earth, and a tap on the pin is reported to whoever waits for it.
/// </summary>
public class PinHelper : MonoBehaviour {
	/// <summary>
	/// The name Unity gives an instantiated prefab; BindEvent can set the pin directly instead.
	/// </summary>
	private const string kPinName = "LocationTrigger(Clone)";

	[SerializeField] private GameObject _circle;
	[SerializeField] private float _turnDuration = 3f;
	[SerializeField] private float _swipeSpeed = 0.25f;

	protected Quaternion mPinRotation = Quaternion.identity;
	protected Quaternion mStartRotation;
	protected float mStartTime;
	protected float mDelay;
	protected bool mTurned;
	protected bool mSwipeEnabled = true;
	protected Vector3 mLastMouse;
	protected Action mTapCallback;
	protected Transform mPin;
	protected LabelHelper mEarthLabel;

	void OnEnable() {
		// Every enable restarts the turn from the current rotation.
		mStartRotation = transform.localRotation;
		mStartTime = Time.time;
		mTurned = false;
	}

	void Update() {
		// t is negative during the delay, then runs 0 to 1 over _turnDuration. With delay 2 and
		// duration 3, t = 0.5 at 3.5 s after enabling.
		float t = (Time.time - mStartTime - mDelay) / _turnDuration;
		if (mTurned) {
			updateSwipe();
		} else if (t >= 1f) {
			// Snap to the exact end rotation, and record the mouse so the first swipe frame does
			// not jump.
			transform.localRotation = mPinRotation;
			mTurned = true;
			mLastMouse = Input.mousePosition;
		} else if (t > 0f) {
			transform.localRotation = Quaternion.Slerp(mStartRotation, mPinRotation, Easing.easeWithType(EasingType.EaseInOutSine, t));
		}

		if (mTapCallback != null && UtilInput.IsMouseDownOutsideOfUI() && isPinTapped()) {
			// Cleared before the call so one tap fires it once and the callback may bind a new
			// one.
			Action callback = mTapCallback;
			mTapCallback = null;
			callback();
		}
	}

	protected void updateSwipe() {
		if (!mSwipeEnabled) {
			return;
		}
		if (Input.GetMouseButtonDown(0)) {
			mLastMouse = Input.mousePosition;
		} else if (Input.GetMouseButton(0)) {
			Vector3 mouse = Input.mousePosition;
			// Horizontal drag only: 100 pixels at speed 0.25 turn the Earth 25 degrees, a
			// rightward drag giving a negative angle.
			transform.Rotate(Vector3.up, -(mouse.x - mLastMouse.x) * _swipeSpeed, Space.Self);
			mLastMouse = mouse;
		}
	}

	protected bool isPinTapped() {
		Transform pin = getPin();
		Collider pinCollider = pin != null ? pin.GetComponent<Collider>() : null;
		if (pinCollider == null || Camera.main == null) {
			return false;
		}
		RaycastHit hit;
		// Collider.Raycast tests only this collider, so objects in front of the pin do not block
		// the tap.
		return pinCollider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, float.MaxValue);
	}

	protected Transform getPin() {
		// Unity's null test also catches a destroyed pin, which is then looked up again.
		if (mPin == null) {
			mPin = transform.Find(kPinName);
		}
		return mPin;
	}

	// the pin's place on the Earth (radians) and the Earth rotation that shows it
	public void SetLatLong(float latitude, float longtitude, Quaternion pinRotation) {
		mPinRotation = pinRotation;
	}

	public void setDelayTime(float delay) {
		mDelay = delay;
	}

	public void disablePinSwipe() {
		mSwipeEnabled = false;
	}

	public void DisableCircle() {
		_circle.SetActive(false);
	}

	public void ChangeCircleLayer(int layer) {
		_circle.layer = layer;
	}

	public void setEarthLabel(LabelHelper label) {
		mEarthLabel = label;
	}

	// shows the pin; the Earth's own label would cover it
	public void setPinVisible() {
		Transform pin = getPin();
		if (pin != null) {
			pin.gameObject.SetActive(true);
		}
		if (mEarthLabel != null) {
			mEarthLabel.ForceHide();
		}
	}

	public void BindEvent(Action callback, Transform pin) {
		mTapCallback = callback;
		mPin = pin;
	}
}
