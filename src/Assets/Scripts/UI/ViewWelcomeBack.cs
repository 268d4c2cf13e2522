/*
 * Each time it shows, it tracks the screen and opens the ViewTimeline overlay unless that overlay
 * is already open. Showing and hiding complete at once, and the back key closes the application.
 * Both buttons act only while the view's state is Active. Continue only pauses the timeline with
 * the ChapterSelect type, while the star selfie button moves to ViewStarFace itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UView;

/// <summary>
/// Greets a returning user over the timeline: continue to the chapter selection (which opens
/// on the chapter they last played), or go straight to the star selfie.
/// </summary>
public class ViewWelcomeBack : AbstractLocationView
{
    [SerializeField] private Button _buttonContinue;
    [SerializeField] private Button _buttonStarSelfie;

    private Timeline _timeline;

    protected override void OnCreate()
    {
        _timeline = FindObjectOfType<Timeline>();

        _buttonContinue.onClick.AddListener(HandleContinuePressed);
        _buttonStarSelfie.onClick.AddListener(HandleStarSelfiePressed);
    }

    protected override void OnShowStart(object data = null)
    {
        Singleton<AnalyticsController>.Instance.TrackScreen("Welcome Back");

        if (!_controller.IsOverlayOpen<ViewTimeline>())
        {
            _controller.OpenOverlay<ViewTimeline>();
        }

        OnShowComplete();
    }

    protected override void OnHideStart()
    {
        OnHideComplete();
    }

    protected override void OnBack()
    {
        Singleton<ApplicationController>.Instance.CloseApplication();
    }

    private void HandleContinuePressed()
    {
        if (state != ViewState.Active)
        {
            return;
        }

        Singleton<AnalyticsController>.Instance.TrackButton("Continue");
        _timeline.Pause(Timeline.PauseType.ChapterSelect);
    }

    private void HandleStarSelfiePressed()
    {
        if (state != ViewState.Active)
        {
            return;
        }

        Singleton<AnalyticsController>.Instance.TrackButton("Star Selfie");
        // Read before StartStarFace and CloseAllOverlays run, so ViewStarFace receives the chapter
        // the playhead was in when the button was pressed.
        int chapterIndex = _timeline.GetPlayheadChapterIndex();
        _timeline.StartStarFace();
        _controller.CloseAllOverlays();
        ChangeLocation<ViewStarFace>(chapterIndex);
    }
}
