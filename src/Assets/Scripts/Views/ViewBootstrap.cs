/*
 * Runs the loading screen. Showing it starts the bootstrap load, and Update polls the bootstrap
 * state each frame to drive the spinner, a percentage and a fading message box. During an asset
 * download, a slow start brings up a download notice and a stalled download becomes an error,
 * after which Update does nothing. On completion, routing depends on onboarding, camera permission
 * and hand-detection progress.
 */
using UnityEngine;
using TMPro;
using UView;
using DG.Tweening;
using Localisation;

public class ViewBootstrap : AbstractView
{
    /// <summary>
    /// After three seconds, a download that has gained less than half its progress shows the
    /// notice; after ten seconds with no gain at all, it becomes an error.
    /// </summary>
    private const float kDownloadProgressCheckDuration  = 3f;
    private const float kDownloadProgressTarget         = 0.5f;
    private const float kDownloadTimeout                = 10f;

    [Header("Components")]

    [SerializeField]
    private TextMeshProUGUI _textProgress;

    [SerializeField]
    private TextMeshProUGUI _textTitle;

    [SerializeField]
    private TextMeshProUGUI _textMessage;

    [SerializeField]
    private GameObject _message;

    [SerializeField]
    private GameObject _loadingSpinner;

    [SerializeField]
    private CanvasGroup _messageGroup;

    [Header("Localisation")]

    [SerializeField]
    private string _downloadTitle = string.Empty;

    [SerializeField]
    private string _downloadBody = string.Empty;

    [SerializeField]
    private string _downloadBodyWifi = string.Empty;

    [SerializeField]
    private string _errorTitle = string.Empty;

    [SerializeField]
    private string _errorBody = string.Empty;

    /// <summary>
    /// Once set, Update stops polling; it is set by a failed bootstrap or a stalled download.
    /// </summary>
    private bool _isError;

    /// <summary>
    /// Hold the last state given to ToggleMessage, so repeat calls can be skipped.
    /// </summary>
    private bool _messageVisible;
    private bool _messageError;

    private bool _downloadStarted;
    private bool _skipDownloadMessage;

    private float _downloadStartTime;
    private float _downloadStartProgress;

    private RectTransform _spinnerTransform;

    protected override void OnShowStart(object data = null)
    {
        // Show and hide complete at once, with no transition.
        OnShowComplete();

        _messageError = false;

        _downloadStarted = false;
        _messageVisible = false;
        _skipDownloadMessage = false;

        _message.gameObject.SetActive(false);
        _loadingSpinner.gameObject.SetActive(false);

        _spinnerTransform = _loadingSpinner.GetComponent<RectTransform>();
        _spinnerTransform.anchoredPosition = new Vector2(0f, 0f);

        // Subscribing before Load means any completion event Load raises reaches this view.
        BootstrapController.Instance.EventComplete += HandleBootstrapComplete;
        BootstrapController.Instance.Load();
    }

    protected override void OnHideStart()
    {
        BootstrapController.Instance.EventComplete -= HandleBootstrapComplete;

        OnHideComplete();
    }

    private void HandleBootstrapComplete(bool success)
    {
        // The checks run in order, so unfinished onboarding wins even when camera permission is
        // also missing.
        if(success)
        {
            _message.gameObject.SetActive(false);
            _loadingSpinner.gameObject.SetActive(false);

            // go to onboarding if we haven't completed just yet
            if(!ApplicationController.Instance.HasCompletedOnboarding)
            {
                ChangeLocation<ViewLogo>(ViewLogo.NextStage.OnBoarding);
            }
            else if(!AllowCameraPlugin.Instance.HasCameraPermissions())
            {
                ChangeLocation<ViewLogo>(ViewLogo.NextStage.Permission);
            }
            else if(!ApplicationController.Instance.HasCompletedHandDetection)
            {
                // Starts the timeline's onboarding before moving on through the logo view with the
                // start stage.
                FindObjectOfType<Timeline>().StartOnboarding(false);

                ChangeLocation<ViewLogo>(ViewLogo.NextStage.Start);
            }
            else
            {
                ChangeLocation<ViewWelcomeBack>();
            }
        }
        else
        {
            _isError = true;
            _loadingSpinner.gameObject.SetActive(false);

            ToggleMessage(true, true);
        }
    }

    private void Update()
    {
        if(_isError)
        {
            return;
        }

        switch(BootstrapController.Instance.state)
        {
            case BootstrapController.State.LoadingAssets:

                if(AssetController.Instance.DownloadRequest != null)
                {
                    // The first frame with a request records the baseline progress and time that
                    // both checks below compare against.
                    if(!_downloadStarted)
                    {
                        _downloadStarted = true;
                        _downloadStartProgress = AssetController.Instance.DownloadRequest.progress;
                        _downloadStartTime = Time.time;
                    }

                
                    // Ten seconds in, a download still at its starting progress, for example 0.1
                    // from a 0.1 start, counts as failed.
                    if(_downloadStarted && Time.time - _downloadStartTime > kDownloadTimeout)
                    {
                        var progressDiff = AssetController.Instance.DownloadRequest.progress - _downloadStartProgress;

                        if(progressDiff <= Mathf.Epsilon)
                        {
                            _isError = true;
                            ToggleMessage(true, true);

                            return;
                        }
                    }

                    // Three seconds in, a gain under 0.5 (0.1 to 0.4) shows the notice; a larger
                    // gain (0.1 to 0.7) sets the skip flag, so the notice is never considered
                    // again.
                    if(!_skipDownloadMessage)
                    {
                        if(_downloadStarted && Time.time - _downloadStartTime > kDownloadProgressCheckDuration)
                        {
                            var progressDiff = AssetController.Instance.DownloadRequest.progress - _downloadStartProgress;

                            if(progressDiff < kDownloadProgressTarget)
                            {
                                ToggleMessage(true, false);
                            }
                            else
                            {
                                _skipDownloadMessage = true;
                            }
                        }
                    }

                    _loadingSpinner.gameObject.SetActive(true);

                    // Shows progress as a whole percent, so 0.427 becomes 43%, and leaves it blank
                    // until any progress is reported.
                    if(AssetController.Instance.DownloadRequest.progress > Mathf.Epsilon)
                    {
                        _textProgress.text = $"{Mathf.RoundToInt(AssetController.Instance.DownloadRequest.progress * 100f)}%";
                    }
                    else
                    {
                        _textProgress.text = string.Empty;
                    }
                }
                else
                {
                    // With no request yet, any notice fades out and the spinner shows without a
                    // percentage.
                    ToggleMessage(false, false);
                    _loadingSpinner.gameObject.SetActive(true);
                    _textProgress.text = string.Empty;
                }

                break;
                    
            case BootstrapController.State.LoadingScene:

                ToggleMessage(false, false);
                _loadingSpinner.gameObject.SetActive(true);
                _textProgress.text = string.Empty;

                break;

            default:

                _loadingSpinner.gameObject.SetActive(false);

                break;
        }
    }

    private void ToggleMessage(bool visible, bool isError)
    {
        // Unchanged visibility and error flag make this a no-op, so per-frame calls do not restart
        // the fade, and a first hide call while nothing is shown returns here.
        if(visible == _messageVisible && _messageError == isError)
        {
            return;
        }

        _messageError = isError;

        if(visible)
        {
            // Moves the spinner down to make room for the box; hiding the box leaves it there.
            _spinnerTransform.anchoredPosition = new Vector2(0f, -78f);

            bool isOnWifi = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;

            _textTitle.text = LocalisationController.instance.GetString(isError ? _errorTitle : _downloadTitle);
            // Shows the error body when there is an error; otherwise _downloadBody is used on a
            // local-area network and _downloadBodyWifi on any other connection.
            _textMessage.text = LocalisationController.instance.GetString(isError ? _errorBody : isOnWifi ? _downloadBody : _downloadBodyWifi);

            _message.gameObject.SetActive(true);

            _messageVisible = true;

            _messageGroup.alpha = 0f;

            // Killing running tweens first stops a pending fade-out from deactivating the box
            // after it is shown again.
            _messageGroup.DOKill();
            _messageGroup.DOFade(1f, 0.3f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                _messageGroup.alpha = 1f;
            });
        }
        else
        {
            _messageVisible = false;

            _messageGroup.DOKill();
            // The box is deactivated only once the fade-out finishes.
            _messageGroup.DOFade(0f, 0.3f).SetEase(Ease.InQuad).OnComplete(() =>
            {
                _message.gameObject.SetActive(false);
            });
        }
    }
}
