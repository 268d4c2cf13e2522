using UnityEngine;
using System;

/// <summary>
/// A simple helper class to wrap the camera permission of the AndroidPermission plugin around an easy to use singleton.
/// It also holds the C# side of that plugin (AndroidPermissionsManager), which AllowLocationPlugin uses too.
/// </summary>
public class AllowCameraPlugin : MonoBehaviour {

    private const string ANDROID_CAMERA_PERMISSION_NAME = "android.permission.CAMERA";

    /// <summary>
    /// Java class of the permission plugin, and its callback interface
    /// </summary>
    private const string PERMISSIONS_PLUGIN_CLASS = "com.unity3d.plugin.UnityAndroidPermissions";
    /// <summary>
    /// "$" is the JVM name separator for a nested interface; AndroidJavaProxy needs that binary
    /// name.
    /// </summary>
    private const string PERMISSIONS_CALLBACK_INTERFACE = PERMISSIONS_PLUGIN_CLASS + "$IPermissionRequestResult";

    /// <summary>
    /// cached single instance of this class
    /// </summary>
    private static AllowCameraPlugin instance;

    /// <summary>
    /// Public getter for our single instance
    /// </summary>
    public static AllowCameraPlugin Instance {
        get {
            // Handle Instantiation of new instance (if needed)
            if (!instance) {
                GameObject plugin = new GameObject("AllowCameraPlugin");
                instance = plugin.AddComponent<AllowCameraPlugin>();
                // Keeps the plugin across scene loads.
                DontDestroyOnLoad(instance);
            }

            return instance;
        }
    }

    /// <summary>
    /// Signature for a permission finished handler delegate.
    /// </summary>
    public delegate void CameraPermissionFinished(bool allowed);

    /// <summary>
    /// Triggered when a camera permission request finishes.
    /// The bool argument indicates whether the permission was allowed.
    /// </summary>
    public static event CameraPermissionFinished OnCameraPermissionFinished;

    /// <summary>
    /// Determines if the user has allowed the app to use the camera.
    /// </summary>
    public bool HasCameraPermissions() {
        // The editor always reports the permission as granted, so the Java plugin is never called
        // there.
        if( Application.isEditor ) {
            return true;
        }
        return AndroidPermissionsManager.IsPermissionGranted(ANDROID_CAMERA_PERMISSION_NAME);
    }

    /// <summary>
    /// Asks the user for the camera; OnCameraPermissionFinished tells the answer.
    /// </summary>
    public void AskCameraPermissions() {
        // Already granted: the event fires inside this call, so subscribe before calling.
        if (HasCameraPermissions()) {
            DispatchOnCameraPermissionFinished(true);
            return;
        }

        // Otherwise the answer arrives later through the proxy, as granted or denied.
        AndroidPermissionsManager.RequestPermission(new string[] { ANDROID_CAMERA_PERMISSION_NAME },
            new AndroidPermissionCallback(
                (grantedPermission) => { // PERMISSION GRANTED
                    Debug.Log("AskCameraPermissions GRANTED");
                    DispatchOnCameraPermissionFinished(true);
                },
                (deniedPermission) => { // PERMISSION DENIED
                    Debug.Log("AskCameraPermissions NOT GRANTED");
                    DispatchOnCameraPermissionFinished(false);
                }
        ));
    }

    /// <summary>
    /// Opens the app's page of the phone settings, where the user can allow the camera.
    /// </summary>
    public void OpenSettings() {
        // A package: URI naming this app; the intent opens its details page in system settings.
        AndroidJavaObject uri = new AndroidJavaClass("android.net.Uri").CallStatic<AndroidJavaObject>("fromParts", "package", Application.identifier, null);
        AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uri);
        CurrentActivity().Call("startActivity", intent);
    }

    /// <summary>
    /// helper function that triggers the event.
    /// </summary>
    private void DispatchOnCameraPermissionFinished( bool allowed ) {
        // With no subscribers the answer is dropped.
        if( OnCameraPermissionFinished != null ) {
            OnCameraPermissionFinished(allowed);
        }
    }

    private static AndroidJavaObject CurrentActivity() {
        return new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
    }

    /// <summary>
    /// Receives the user's answer from the permission plugin (Java calls these methods by name).
    /// </summary>
    public class AndroidPermissionCallback : AndroidJavaProxy {
        private readonly Action<string> onGranted;
        private readonly Action<string> onDenied;

        /// <summary>
        /// Null callbacks are allowed and skipped.
        /// </summary>
        public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback) : base(PERMISSIONS_CALLBACK_INTERFACE) {
            onGranted = onGrantedCallback;
            onDenied = onDeniedCallback;
        }

        /// <summary>
        /// Java calls these by name; renaming them breaks the callback.
        /// </summary>
        public void OnPermissionGranted(string permissionName) {
            if (onGranted != null) {
                onGranted(permissionName);
            }
        }

        public void OnPermissionDenied(string permissionName) {
            if (onDenied != null) {
                onDenied(permissionName);
            }
        }
    }

    /// <summary>
    /// Asks the permission plugin of the phone.
    /// </summary>
    public static class AndroidPermissionsManager {
        public static bool IsPermissionGranted(string permissionName) {
            // A new plugin object is created on every call.
            return new AndroidJavaObject(PERMISSIONS_PLUGIN_CLASS).Call<bool>("IsPermissionGranted", CurrentActivity(), permissionName);
        }

        public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback) {
            new AndroidJavaObject(PERMISSIONS_PLUGIN_CLASS).Call("RequestPermissionAsync", CurrentActivity(), permissionNames, callback);
        }
    }
}
