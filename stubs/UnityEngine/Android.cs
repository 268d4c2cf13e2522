// Stand-in for UnityEngine's Android bridge and device info: answers as a phone without the feature would, and logs what was asked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        const string PermissionsPlugin = "com.unity3d.plugin.UnityAndroidPermissions";
        // Stand-in only: Android permissions the phone's user refuses (e.g. "android.permission.CAMERA"); all others are granted.
        public static readonly HashSet<string> DeniedPermissions = new HashSet<string>();
        internal static void ResetPermissions() { DeniedPermissions.Clear(); }

        protected readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            if (!(this is AndroidJavaClass) && className != PermissionsPlugin) Debug.Log("[Android] new " + className);
        }
        // An object the phone hands back (not one the app makes): not logged.
        private AndroidJavaObject(bool answer, string className) { this.className = className; }

        public void Call(string methodName, params object[] args) => Call<object>(methodName, args);
        /// <summary>
        /// No Java method runs here: the call is logged and Answer gives a default value, an empty
        /// string or a new unlogged object, where Unity calls the Java method through JNI.
        /// </summary>
        public T Call<T>(string methodName, params object[] args)
        {
            if (className == PermissionsPlugin)
            {
                if (methodName == "IsPermissionGranted") return (T)(object)!DeniedPermissions.Contains((string)args[1]);
                if (methodName == "RequestPermissionAsync") { RequestPermissions((string[])args[1], (AndroidJavaProxy)args[2]); return default; }
            }
            Debug.Log("[Android] " + className + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");
            // This only records a quit request; on a phone, moveTaskToBack sends the app's task to
            // the background.
            if (methodName == "moveTaskToBack") Application.quitRequested = true;
            return Answer<T>(methodName);
        }
        public T CallStatic<T>(string methodName, params object[] args)
        {
            Debug.Log("[Android] " + className + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");
            return Answer<T>(methodName);
        }
        public T GetStatic<T>(string fieldName) => Answer<T>(fieldName);

        T Answer<T>(string member) =>
            typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(true, className + "." + member)
            : typeof(T) == typeof(string) ? (T)(object)"" : default;

        static void RequestPermissions(string[] names, AndroidJavaProxy callback)
        {
            Debug.Log("[Android] permission request: " + string.Join(", ", names));
            // The user's answer arrives later, as it does from the phone's dialog.
            new AsyncOperation(() =>
            {
                foreach (var n in names)
                {
                    bool granted = !DeniedPermissions.Contains(n);
                    callback?.Invoke(granted ? "OnPermissionGranted" : "OnPermissionDenied", new object[] { n });
                }
            });
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            var types = Array.ConvertAll(args, a => a?.GetType() ?? typeof(object));
            GetType().GetMethod(methodName, types)?.Invoke(this, args);
            return null;
        }
    }

    /// <summary>
    /// These are fixed answers for any machine, where Unity reports the running device's own
    /// values.
    /// </summary>
    public static class SystemInfo
    {
        public static bool supportsComputeShaders => true;
        public static string deviceModel => "Android Phone";
        public static string graphicsDeviceName => "None (stand-in)";
        public static int graphicsShaderLevel => 50;
    }
}
