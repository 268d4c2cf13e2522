/*
 * End screen offering restart, chapter selection and a new photo, with Back closing the
 * application. Restart and chapter selection clear pooled sound effects before leaving.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UView;

public class ViewEnd : AbstractLocationView
{
    [SerializeField] private Button _buttonChapters;
    [SerializeField] private Button _buttonRestart;
    [SerializeField] private Button _buttonRetake;

    private ViewAnimationController _animation;

    protected override void OnCreate()
    {
        // The layout is rebuilt before the show animation is sampled at its first frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        _animation = GetComponent<ViewAnimationController>();
        _animation.SampleAndHold("EndShow", 0f);

        _buttonRestart.onClick.AddListener(HandleRestartPressed);
        _buttonChapters.onClick.AddListener(HandleChaptersPressed);
        _buttonRetake.onClick.AddListener(HandleRetakePressed);
    }

    protected override void OnShowStart(object data = null)
    {
        Singleton<AnalyticsController>.Instance.TrackScreen("End");
        float delay = _animation.Play("EndShow");
        Invoke("OnShowComplete", delay);
    }

    protected override void OnHideStart()
    {
        float delay = _animation.Play("EndHide");
        Invoke("OnHideComplete", delay);
    }

    protected override void OnBack()
    {
        Singleton<ApplicationController>.Instance.CloseApplication();
    }

    private void HandleRestartPressed()
    {
        if (state != ViewState.Active && state != ViewState.Showing)
        {
            return;
        }

        Singleton<AnalyticsController>.Instance.TrackButton("Restart");
        ActorPool.ClearActors<SoundLib.SoundEffect>();
        ChangeLocation<ViewLogo>(ViewLogo.NextStage.Restart);
    }

    private void HandleChaptersPressed()
    {
        if (state != ViewState.Active && state != ViewState.Showing)
        {
            return;
        }

        Singleton<AnalyticsController>.Instance.TrackButton("Discover More");
        ActorPool.ClearActors<SoundLib.SoundEffect>();
        Timeline timeline = FindObjectOfType<Timeline>();
        // Moves the playhead to chapter 4 and pauses for chapter select. ViewChapterSelection
        // likewise chooses index 4 when it was reached from ViewEnd.
        timeline.SetPlayheadChapter(4);
        timeline.Pause(Timeline.PauseType.ChapterSelect);
    }

    private void HandleRetakePressed()
    {
        if (state != ViewState.Active && state != ViewState.Showing)
        {
            return;
        }

        Singleton<AnalyticsController>.Instance.TrackButton("New Photo");
        // Star face is started on the timeline before the sounds are cleared and the view switches
        // to ViewStarFace without data.
        FindObjectOfType<Timeline>().StartStarFace();
        ActorPool.ClearActors<SoundLib.SoundEffect>();
        ChangeLocation<ViewStarFace>();
    }
}
