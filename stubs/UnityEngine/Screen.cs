// Stand-in for UnityEngine.Screen: a 1080x1920 portrait phone screen.
namespace UnityEngine
{
    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        /// <summary>
        /// A fixed value, where Unity reports the device's screen density.
        /// </summary>
        public static float dpi => 420f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
