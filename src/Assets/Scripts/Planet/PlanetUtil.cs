/*
 * Drives a planet through a timed appearance sequence kept in mStatus. Awake spawns a proto object
 * as a child, hides the planet's own mesh, sets its scale to zero and pulls it in to a quarter of
 * its distance. Each public call (CrossFadePlanet, FormPlanet, JumpToPlanet, Fade2Dark, Disappear)
 * switches the status and resets mTime, and every state measures its progress from mTime. Update
 * then advances the current state on each frame, rewriting the proto material's _center, _time,
 * _radius and _alpha so the proto follows the planet. The label is created the first time one of
 * those calls needs it, and it is repositioned on every frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlanetUtil : MonoBehaviour {
	public GameObject protoPrefab;
	protected Transform mProto;
	protected Material mProtoMat;
	protected Status mStatus;
	protected Color mInitCol1;
	protected Color mInitCol2;
	protected Vector3 targetScale;
	protected float mTime;
	protected float lerpSpeed;

	public float crossFadeTime = 1f;
	protected float mMaxScale = 0.04f;

	protected readonly float defaultScale = 0.2832f;
	protected readonly float defaultSpeed = 0.001f;
	protected readonly float defaultSize = 0.06f;
	protected readonly float fadeInPeriod = 6f;
	protected float mDefaultDistance;
	protected bool mHasSubElement;
	protected bool mIsEarth;
	protected bool mSoundSwitched;
	
	protected Material mStarMat;
	protected Material mSubMat;

	protected LabelHelper mLabel;
	protected Collider mCollider;

	protected enum Status {
		Hidden,
		ShowProto,
		ShowPlanet,
		FadeOut,
		Finished,
		Disappear
	};

	public bool IsEarth() {
		return mIsEarth;
	}

	/// <summary>
	/// Earth always gets full brightness. Other planets use the smaller of their local distance and
	/// their distance to the camera, map 0.1–1.1 onto 1–0, and apply a smoothstep curve; for
	/// example, dist 0.6 gives val 0.5 and fac 0.5. The method writes fac times the initial colour
	/// and returns fac so FadeOut can reuse it.
	/// </summary>
	float adjustBrightness() {
		if (mIsEarth) return 1;
		var dist0 = transform.localPosition.magnitude;
		var dist1 = Vector3.Distance(transform.position, Camera.main.transform.position);
		// closer of the two distances
		var dist = Mathf.Min(dist0, dist1);
		var val = 1 - Mathf.Clamp01((dist - 0.1f) / (1f));
		var fac = val * val * (3f - 2f * val);

		mStarMat.SetColor("_Color", fac * mInitCol1);
		return fac;
	}

	void Awake () {
		GameObject go = Instantiate(protoPrefab, transform.position, Quaternion.identity);
		mProto = go.transform;
		mProto.parent = transform;
		go.name = "Proto_" + this.name;
		mIsEarth = this.name == "Earth";
		lerpSpeed = (mIsEarth ? 1f : 15f) * this.defaultSpeed;

		mProtoMat = mProto.GetComponent<MeshRenderer>().material;
		mTime = TimerEventListener.GetElapsedSeconds();
		targetScale = transform.localScale;

		// Caps the proto radius at 1/16 of the target x scale; for example, a target x of 0.32
		// gives 0.02.
		mMaxScale = Mathf.Min(mMaxScale, targetScale.x / 16f);
		transform.localScale = Vector3.zero;
		// The full distance is recorded before the planet is pulled in to a quarter of it, because
		// ShowProto and JumpToPlanet restore this distance later.
		mDefaultDistance = transform.localPosition.magnitude;
		transform.localPosition *= 0.25f;
		GetComponent<MeshRenderer>().enabled = false;

		mProtoMat.SetVector("_center", transform.position);
		mProtoMat.SetFloat("_alpha", 0);
		mProtoMat.SetFloat("_radius", 0);

		mStarMat = GetComponent<MeshRenderer>().material;
		mInitCol1 = mStarMat.GetColor("_Color");
	}
	  
	public void CrossFadePlanet() {
		createLabel();
		mStatus = Status.ShowProto;
		mTime = TimerEventListener.GetElapsedSeconds();
	}

	public void Fade2Dark() {
		if (mProto != null && mProto.gameObject != null) {
			GameObject.Destroy(mProto.gameObject);
		}
		mStatus = Status.FadeOut;
		mTime = TimerEventListener.GetElapsedSeconds();
		// Earth fades its Moon child's material instead of its own.
		if (this.name == "Earth") {
			mStarMat = transform.Find("Moon").GetComponent<MeshRenderer>().material;
			mInitCol1 = mStarMat.GetColor("_Color");
		}
		else {
			mStarMat = GetComponent<MeshRenderer>().material;
			mInitCol1 = mStarMat.GetColor("_Color");
		}
		// An optional RingMain child fades along with the planet, using its own initial colour.
		var sub = this.transform.Find("RingMain");
		if (sub != null) {
			mHasSubElement = true;
			mSubMat = sub.GetComponent<MeshRenderer>().material;
			mInitCol2 = mSubMat.GetColor("_Color");
		}
	}

	public void Disappear() {
		mStatus = Status.Disappear;
		mTime = TimerEventListener.GetElapsedSeconds();
	}

	/// <summary>
	/// Moving mTime back by fadeInPeriod makes the Hidden fade factor start at 1, so the proto
	/// appears fully formed. This relies on Awake having already set mTime and mProtoMat.
	/// </summary>
	public void StartWithProtoFormed() {
		mTime -= fadeInPeriod;
		mProtoMat.SetFloat("_alpha", 1);
		mProtoMat.SetVector("_center", transform.position);
		mProtoMat.SetFloat("_time", crossFadeTime);
		mProtoMat.SetFloat("_radius", mMaxScale);
	}

	protected void createLabel() {
		if (mLabel == null) {
			mCollider = GetComponent<Collider>();
			mLabel = Singleton<LabelFactory>.Instance.CreateLabel(
				"ARLabel" + name, Random.value > 0.5f ? OffsetMode.Up : OffsetMode.Down
			);
			mLabel.Resize(1f);

			if (mIsEarth) GetComponent<PinHelper>().setEarthLabel(mLabel);
		}
	}
	
	protected void updateLabel() {
		if (mLabel != null) {
			var camPos = Camera.main.transform.position;
			var camDir = -Camera.main.transform.forward;
			
			RaycastHit hit;
			// The label sits on the planet only when the first thing hit by a ray from the camera
			// is named like this object. Otherwise it is moved 100 units behind the camera. If the
			// ray hits nothing, the label keeps its last position.
			if (Physics.Raycast(camPos, Vector3.Normalize(transform.position - camPos), out hit)) {
				if (hit.transform.name == this.name) {
					mLabel.UpdatePosition(this.transform.position, 1f);
				}
				else {
					mLabel.UpdatePosition(camPos + 100f * camDir, 1f);
				}
			}
		}
	}
	
	public void FormPlanet() {
		createLabel();
		mStatus = Status.ShowPlanet;
		mTime = TimerEventListener.GetElapsedSeconds();
		GetComponent<MeshRenderer>().enabled = true;
	}

	protected float step(float val, float steps) {
		// Quantises downward, for example step(0.37, 4) = floor(1.48)/4 = 0.25.
		return Mathf.Floor(val * steps) / steps;
	}

	public void JumpToPlanet() {
		createLabel();
		mStatus = Status.ShowPlanet;
		mTime = TimerEventListener.GetElapsedSeconds();
		GetComponent<MeshRenderer>().enabled = true;
		transform.localScale = targetScale;
		transform.localPosition = mDefaultDistance * transform.localPosition.normalized;
	}

	private void Update () {
		var now = TimerEventListener.GetElapsedSeconds();
		updateLabel();

		if (mStatus == Status.Hidden) {
			// The fade factor rises from 0 to 1 over fadeInPeriod, which is 6 s. It slows the
			// orbit drift at first and grows the proto radius to a quarter of mMaxScale.
			var fac = Mathf.Min(1f, (now - mTime) / fadeInPeriod);
			transform.RotateAround(transform.parent.position, Vector3.up, -5f * Time.deltaTime * fac);
			mProtoMat.SetFloat("_alpha", Easing.easeWithType(EasingType.EaseInQuad, fac));
			mProtoMat.SetVector("_center", transform.position);
			mProtoMat.SetFloat("_time", 0.1f * now + crossFadeTime);
			mProtoMat.SetFloat("_radius", 0.25f * fac * mMaxScale);
		}
		else if (mStatus == Status.ShowProto) {
			// On each frame the planet closes 3% of the remaining gap to its full distance, so
			// fac1 approaches 1 and the proto radius grows as it moves outward.
			var fac = Mathf.Lerp(transform.localPosition.magnitude, mDefaultDistance, 0.03f);
			transform.localPosition = fac * transform.localPosition.normalized;

			var fac1 = fac / mDefaultDistance;
			if (mIsEarth) fac1 *= 0.4f;
			var fac2 = Mathf.Min(1f, (now - mTime) / crossFadeTime);
			if (mLabel != null) mLabel.SetTransparency(Mathf.Clamp01((1f) * fac2));
			transform.RotateAround(transform.parent.position, Vector3.up, -(1f - fac2) * 5f * Time.deltaTime);

			// mMaxScale eases toward a quarter of the target x scale, and does so faster as the
			// crossfade progresses.
			mMaxScale = Mathf.Lerp(mMaxScale, targetScale.x / 4f, 0.1f * fac2);
			mProtoMat.SetVector("_center", transform.position);
			mProtoMat.SetFloat("_time", 0.1f * now + crossFadeTime);
			mProtoMat.SetFloat("_radius", fac1 * mMaxScale);
		}
		else if (mStatus == Status.ShowPlanet) {
			// fac runs from 0 to 1 over 8 s, and fac1 falls as fac rises. Non-Earth planets
			// therefore scale toward fac1 times their target, while their proto and label fade
			// out.
			var fac = Mathf.Min(1f, (now - mTime) / 8f);
			var fac1 = Easing.easeWithType(EasingType.EaseOutQuart, (1 - fac));

			if (mIsEarth) {
				// For Earth, fac2 stays 0 for the first 20 s in this state and then ramps to 1
				// over the next 20 s. mSoundSwitched makes the sound swap happen only once, and
				// _Blend moves from 0 to 6.
				var fac2 = Mathf.Clamp01((now - mTime - 20f) / 20f);
				if (fac2 > 0 && !mSoundSwitched) {
					mSoundSwitched = true;
					Singleton<SoundController>.Instance.FadeoutSoundEffect("sfx_early_earth", 3f);
					Singleton<SoundController>.Instance.PlaySoundWithTransform("sfx_water_earth", transform, true, 3f);
				}
				mStarMat.SetFloat("_Blend", 6f * fac2);
				transform.localScale = Vector3.Lerp(transform.localScale, targetScale, lerpSpeed);
			}
			else {
				transform.localScale = Vector3.Lerp(transform.localScale, fac1 * targetScale, lerpSpeed);
				adjustBrightness();
			}
			
			mProtoMat.SetVector("_center", transform.position);
			mProtoMat.SetFloat("_time", 0.1f * now + crossFadeTime);
			mProtoMat.SetFloat("_alpha", fac1);

			if (!mIsEarth && mLabel != null) {
				mLabel.SetTransparency(fac1);
				if (fac1 <= 0) Singleton<LabelFactory>.Instance.DestroyLabel(mLabel);
			}
		}
		else if (mStatus == Status.FadeOut) {
			// The fade lasts 6.5 s. The colour combines the distance brightness with an ease-out
			// fade, and once the status becomes Finished no Update branch runs.
			var fac = Mathf.Min(1f, (now - mTime) / 6.5f);
			var fac1 = 1f - 1f * Easing.easeWithType(EasingType.EaseOutCubic, fac);
			mStarMat.SetColor("_Color", adjustBrightness() * fac1 * mInitCol1);
			if (mHasSubElement) mSubMat.SetColor("_Color", fac1 * mInitCol2);

			if (fac >= 1)
				mStatus = Status.Finished;
		}
		else if (mStatus == Status.Disappear) {
			// Scale shrinks by 7% on each frame, so after 10 frames it is about 0.48 of its start.
			transform.localScale *= 0.93f;
		}
	}
}
