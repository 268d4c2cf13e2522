/*
 * This location is shown when camera permission is missing and offers a settings button. Pressing
 * the button opens system settings and polls every half second. Once permission is present, the
 * coroutine sets a flag. On the next Update, the view removes any existing AR session, restarts
 * the camera feed and moves to the welcome-back location.
 */
using System.Collections;
using DG.Tweening;
using GoogleARCore;
using UView;
using UnityEngine;
using UnityEngine.UI;

public class ViewPermission : AbstractView
{
    [Header("Components")]
    [SerializeField] private Button _buttonSettings;

    [Header("Debug")]
    [SerializeField] private bool _testPersmissionsFailed = false;
    [Header("AR core session config.")]
    [SerializeField] private ARCoreSessionConfig SessionConfig;

    /// <summary>
    /// Set by the polling coroutine and consumed by Update. Update does the AR teardown and
    /// location change on the main loop, then clears the flag so they run once.
    /// </summary>
    private bool _permissionGranted = false;

    private TimeLineEventData _cacheEvent = null;
    private TimeLineEventData _cachedPermissionEvent = null;

    protected override void OnCreate()
    {
        _buttonSettings.onClick.AddListener(HandleSettingsPressed);
        _buttonSettings.gameObject.SetActive(true);
    }
    private IEnumerator CreateNewARCoreSession(ARCoreSession arSession)
    {
        GameObject obj = arSession.gameObject;
        arSession.enabled = false;
        Destroy(arSession);
        yield return new WaitForSeconds(1);
        //NewSession
        ARCoreSession newSession = obj.AddComponent<ARCoreSession>();
        newSession.SessionConfig = SessionConfig;
        newSession.enabled = true;
        //NewCameraFeed
        ARCoreBackgroundRenderer arCoreRender = FindObjectOfType<ARCoreBackgroundRenderer>();
        arCoreRender.OnEnable();
        arCoreRender.TurnOnCameraFeed();
    }

    void Update()
    {
        if(_permissionGranted)
        {
            Debug.Log("change location");
            //Destroy Existing AR instances
            ARCoreSession arSession = FindObjectOfType<ARCoreSession>();
            if ( arSession != null)
            {
                // Any existing session is destroyed before the camera feed is turned back on.
                Destroy(arSession);
                Debug.Log("has ar session");
            }
            ARCoreBackgroundRenderer arCore = FindObjectOfType<ARCoreBackgroundRenderer>();
            arCore.OnEnable();
            arCore.TurnOnCameraFeed();

            ChangeLocation<ViewWelcomeBack>();
            _permissionGranted = false;
        }
         
    }
    protected override void OnShowStart(object data = null)
    {
        // There is no animation: show and hide complete after a fixed half second.
        Invoke("OnShowComplete", 0.5f);
    }

    protected override void OnHideStart()
    {
        Invoke("OnHideComplete", 0.5f);
    }

    private IEnumerator RoutineWaitForPersmissions()
    {
        while (!AllowCameraPlugin.Instance.HasCameraPermissions())
        {
            yield return new WaitForSeconds(0.5f);
        }
        _permissionGranted = true;
        Debug.Log("permission granted");
    }

    private void HandleSettingsPressed()
    {
        AnalyticsController.Instance.TrackButton("Camera Settings");
        AllowCameraPlugin.Instance.OpenSettings();
        // Earlier coroutines are stopped first, so repeated presses leave only one poll running.
        StopAllCoroutines();
        StartCoroutine(RoutineWaitForPersmissions());
    }
}
