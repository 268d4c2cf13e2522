using UnityEngine;

/// <summary>
/// Scales the particle effects to the phone: the frame rate the app has kept
/// since it started decides how much of each effect is drawn.
/// </summary>
public static class PerformanceWatcher {

	private const float kTargetFrameRate = 30f;
	private const float kMinQuality = 0.5f;

	// proto-disk particles are laid out on a square whose side is a multiple of the
	// compute shader's 11 threads; 44 x 44 at full quality
	private const int kThreadGroup = 11;
	private const int kMaxGroups = 4;

	public static float getQualityRatio() {
		if (Time.frameCount == 0 || Time.realtimeSinceStartup <= 0f) {
			return 1f;
		}
		float frameRate = Time.frameCount / Time.realtimeSinceStartup;
		return Mathf.Clamp(frameRate / kTargetFrameRate, kMinQuality, 1f);
	}

	public static int getProtoParticleNumber() {
		int side = kThreadGroup * Mathf.Clamp(Mathf.RoundToInt(kMaxGroups * getQualityRatio()), 1, kMaxGroups);
		return side * side;
	}
}
