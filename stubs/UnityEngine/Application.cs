// Stand-in for UnityEngine.Application (no engine here): data folders and URL opening are logged, a request to quit is recorded.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string s_dataPath, s_persistentDataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string text, string stack, LogType type) => logMessageReceived?.Invoke(text, stack, type);

        // Settable by the host (stand-in only): src/Assets, found by walking up from the program's folder.
        public static string dataPath
        {
            get => s_dataPath ??= FindDataPath();
            set => s_dataPath = value;
        }
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static string persistentDataPath
        {
            get => s_persistentDataPath ??= Path.Combine(Path.GetTempPath(), "BigBangAR");
            set => s_persistentDataPath = value;
        }
        public static string identifier => "com.DefaultCompany.BigBangAR";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        // Stand-in only: true once the app asked to quit.
        public static bool quitRequested { get; set; }

        public static void OpenURL(string url) => Debug.Log("[Application] OpenURL " + url);

        static string FindDataPath()
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                var p = Path.Combine(d.FullName, "src", "Assets");
                if (Directory.Exists(p)) return p.Replace('\\', '/');
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets").Replace('\\', '/');
        }
    }
}
