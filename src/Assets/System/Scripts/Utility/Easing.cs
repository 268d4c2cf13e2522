public class AnimationUtil {

    public static float sizeCurve(float t) {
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
