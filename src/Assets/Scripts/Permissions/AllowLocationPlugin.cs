using UnityEngine;
using System;

/// <summary>
/// A simple helper class to wrap functionality of AndroidPermission Plugin around an easy to use singleton.
/// </summary>
public class AllowLocationPlugin : MonoBehaviour {

    private const string ANDROID_LOCATION_PERMISSION_NAME = "android.permission.ACCESS_COARSE_LOCATION";

    /// <summary>
    /// cached single instance of this class
    /// </summary>
    private static AllowLocationPlugin instance;

    /// <summary>
    /// Public getter for our single instance
    /// </summary>
    /// <value>The instance.</value>
    public static AllowLocationPlugin Instance {
        get {
            // Handle Instantiation of new instance (if needed)
            if (!instance) {
                GameObject plugin = new GameObject("AllowLocationPlugin");
                instance = plugin.AddComponent<AllowLocationPlugin>();
                // Keeps the plugin's root GameObject alive across scene loads.
                DontDestroyOnLoad(instance);
            }

            return instance;
        }
    }

    /// <summary>
    /// Signature for a permission full handler delegate.
    /// </summary>
    /// <param name="allowed">If set to <c>true</c> allowed.</param>
    public delegate void LocationPermissionFinished(bool allowed);

    /// <summary>
    /// Triggered when a location permission request finishes.
    /// The bool argument indicates whether the permission was allowed.
    /// </summary>
    public static event LocationPermissionFinished OnLocationPermissionFinished;

    /// <summary>
    /// Determines if we have location permissions (ie allow location sharing).
    /// </summary>
    /// <returns>true</c> if has location permissions; otherwise, <c>false</c>.</returns>
    public bool HasLocationPermissions() {
        // The editor has no permission dialog, so it always reports location as granted.
        if( Application.isEditor ) {
            return true;
        }
        else {
            return Input.location.isEnabledByUser;
        }
    }

    /// <summary>
    /// Asks for location permissions.
    /// </summary>
    public void AskLocationPermissions() {
        // In the editor this does nothing and the event never fires, so listeners must not wait on
        // it there.
        if (!Application.isEditor) {
            if (HasLocationPermissions()) {
                // Location is already enabled, so the result is reported at once without showing a
                // request.
                DispatchOnLocationPermissionFinished(HasLocationPermissions());
            }
            else {
                // The answer arrives later through exactly one of the two callbacks, and each
                // raises the event once.
                AllowCameraPlugin.AndroidPermissionsManager.RequestPermission(new string[] { ANDROID_LOCATION_PERMISSION_NAME },
                    new AllowCameraPlugin.AndroidPermissionCallback(
                    (grantedPermission) => { // PERMISSION GRANTED
                        Debug.Log("AskLocationPermissions GRANTED");
                        DispatchOnLocationPermissionFinished(true);
                    },
                    (deniedPermission) => { // PERMISSION DENIED
                        Debug.Log("AskLocationPermissions NOT GRANTED");
                        DispatchOnLocationPermissionFinished(false);
                    }
               ));
            }
        }
    }

    /// <summary>
    /// Callback that I set up to use from the android plugin
    /// it triggers the event that will call any related delegates
    /// </summary>
    public void OnAskLocationPermissionsFinished( string message ) {
        bool allowed = false;

        // Only the exact string "true" counts as allowed; any other message, "True" included, is
        // reported as a denial.
        if( message.Equals("true") ){
            allowed = true;
        }

        DispatchOnLocationPermissionFinished(allowed);

    }

    /// <summary>
    /// helper function that triggers the event.
    /// </summary>
    /// <param name="allowed">If set to <c>true</c> allowed.</param>
    private void DispatchOnLocationPermissionFinished( bool allowed ) {
        // With no subscribers, dispatching does nothing.
        if( OnLocationPermissionFinished != null ) {
            OnLocationPermissionFinished(allowed);
        }
    }



}
