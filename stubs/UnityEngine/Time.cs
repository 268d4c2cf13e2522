// Stand-in for UnityEngine.Time: advanced by Player.Step (no engine clock here).
namespace UnityEngine
{
    /// <summary>
    /// Time moves only through Advance, one frame per call, unlike Unity, whose engine advances it
    /// each frame.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
            time += deltaTime;
        }
        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = smoothDeltaTime = realtimeSinceStartup = 0;
            frameCount = 0; timeScale = 1f;
        }
    }
}
