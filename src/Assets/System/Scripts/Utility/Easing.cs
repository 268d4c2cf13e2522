/// <summary>
/// Collects easing maths for animation. Easing.easeWithType maps a progress value through one of
/// the EasingType curves. AnimationUtil wraps fixed curve choices under named helpers and adds a
/// noise-based jitter. AssetReference is a serializable pair of bundle and asset names whose
/// serialization callbacks do nothing.
/// </summary>
public class AnimationUtil {

    public static float sizeCurve(float t) {
		// Only this helper caps t at 1 before easing; the others pass t through unchanged.
		return Easing.easeWithType(EasingType.EaseInExpo, UnityEngine.Mathf.Min (1.0f, t));
    }

    public static float inflateCurve(float t) {
		return Easing.easeWithType(EasingType.EaseInExpo, t);
    }

    public static float visibleCurve(float t) {
	    return Easing.easeWithType(EasingType.EaseInQuad, t);
    }

	public static float scaleCurve(float t) {
		return Easing.easeWithType(EasingType.EaseOutBack, t);
	}

	public static float powerCurve(float t) {
		return Easing.easeWithType(EasingType.EaseInQuart, t);
	}

	public static float expandCurve(float t) {
		return Easing.easeWithType(EasingType.EaseOutInCirc, t);
	}

	public static UnityEngine.Vector3 noiseJitter(UnityEngine.Vector3 pos, float frequency, float scale) {
		var deltaVelocity = Noise.Perlin3D(pos, frequency) * scale;
		const float randomisationDegree = 0.02f;
		// Returns the noise sample's derivative, scaled by scale and then by 0.02.
		return randomisationDegree * deltaVelocity.derivative;
	}
}

[System.Serializable]
public class AssetReference : UnityEngine.ISerializationCallbackReceiver {
	public string assetBundle;
	public string assetName;
	
	public void OnBeforeSerialize() {
	}
	public void OnAfterDeserialize() {
	}
}

public enum EasingType {
	EaseInQuad, EaseOutQuad, EaseInOutQuad,
	EaseOutCubic, EaseInOutCubic,
	EaseInQuart, EaseOutQuart,
	EaseInQuint,
	EaseInSine, EaseOutSine, EaseInOutSine,
	EaseInExpo, EaseOutExpo, EaseInOutExpo,
	EaseInCirc, EaseInOutCirc, EaseOutInCirc,
	EaseOutBack,
	EaseInBounce,
	EaseInAtan
}

public static class Easing {

	// t runs 0..1; the result is 0 at t = 0 and 1 at t = 1
	public static float easeWithType(EasingType type, float t) {
		// Every EasingType member has its own case.
		switch (type) {
		case EasingType.EaseInQuad: return t * t;
		case EasingType.EaseOutQuad: return t * (2f - t);
		// Worked example: t = 0.25 gives 0.125, and t = 0.75 gives 1 - 2 × 0.0625 = 0.875.
		case EasingType.EaseInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
		case EasingType.EaseOutCubic: return 1f - Pow(1f - t, 3);
		case EasingType.EaseInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * Pow(1f - t, 3);
		case EasingType.EaseInQuart: return Pow(t, 4);
		case EasingType.EaseOutQuart: return 1f - Pow(1f - t, 4);
		case EasingType.EaseInQuint: return Pow(t, 5);
		case EasingType.EaseInSine: return 1f - UnityEngine.Mathf.Cos(t * UnityEngine.Mathf.PI * 0.5f);
		case EasingType.EaseOutSine: return UnityEngine.Mathf.Sin(t * UnityEngine.Mathf.PI * 0.5f);
		case EasingType.EaseInOutSine: return 0.5f * (1f - UnityEngine.Mathf.Cos(t * UnityEngine.Mathf.PI));
		// The t <= 0 check returns exactly 0, because 2^-10 alone would leave about 0.001.
		case EasingType.EaseInExpo: return t <= 0f ? 0f : UnityEngine.Mathf.Pow(2f, 10f * (t - 1f));
		case EasingType.EaseOutExpo: return t >= 1f ? 1f : 1f - UnityEngine.Mathf.Pow(2f, -10f * t);
		case EasingType.EaseInOutExpo:
			if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
			return t < 0.5f ? 0.5f * UnityEngine.Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * UnityEngine.Mathf.Pow(2f, 10f - 20f * t);
		// Max(0, …) keeps the square root defined for t slightly above 1.
		case EasingType.EaseInCirc: return 1f - UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Max(0f, 1f - t * t));
		case EasingType.EaseInOutCirc:
			return t < 0.5f ? 0.5f * easeWithType(EasingType.EaseInCirc, 2f * t) : 0.5f + 0.5f * EaseOutCirc(2f * t - 1f);
		case EasingType.EaseOutInCirc:
			return t < 0.5f ? 0.5f * EaseOutCirc(2f * t) : 0.5f + 0.5f * easeWithType(EasingType.EaseInCirc, 2f * t - 1f);
		case EasingType.EaseOutBack: {
			const float s = 1.70158f;
			float u = t - 1f;
			// This curve overshoots past 1 before settling. Worked example: t = 0.8 gives about
			// 1.046.
			return 1f + u * u * ((s + 1f) * u + s);
		}
		// Mirrors the bounce curve, so the bounces happen near the start.
		case EasingType.EaseInBounce: return 1f - EaseOutBounce(1f - t);
		case EasingType.EaseInAtan: {
			// arctangent curve, normalised to 0..1
			const float k = 15f;
			// Dividing by atan(k) makes t = 0 land exactly on 0.
			return 1f + UnityEngine.Mathf.Atan(k * (t - 1f)) / UnityEngine.Mathf.Atan(k);
		}
		// Reached only by integer values cast to EasingType that match no member; t is returned
		// unchanged.
		default: return t;
		}
	}

	private static float Pow(float t, int n) {
		float r = 1f;
		// Multiplies by t n times, so n = 0 returns 1.
		for (int i = 0; i < n; i++) r *= t;
		return r;
	}

	private static float EaseOutCirc(float t) {
		return UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Max(0f, 1f - (t - 1f) * (t - 1f)));
	}

	private static float EaseOutBounce(float t) {
		// Four parabolic segments, each ending at a lower rebound height: 1, 0.9375 and 0.984375
		// minus the segment offset.
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
