/*
 * Overlay that shows a chapter's title, stays up for _hideDelay seconds after it finishes
 * appearing, then closes itself. A "Pause" event cuts this sequence short; _forceClose makes
 * OnHideStart skip the hide animation. The listener added in OnCreate is removed in
 * OnHideComplete.
 */
using UnityEngine;
using UView;

public class ViewChapterTitle : AbstractView
{
    [SerializeField] private ComponentChapterTitle _chapterTitle;
    [SerializeField] private float _hideDelay = 3f;

    private ViewAnimationController _animation;
    private bool _forceClose;

    protected override void OnCreate()
    {
        _forceClose = false;
        _animation = GetComponent<ViewAnimationController>();
        _animation.SampleAndHold("ChapterTitleShow", 0f);
        EventManager.StartListening("Pause", OnPause);
    }

    protected override void OnShowStart(object data = null)
    {
        // The title is set up only when data is a Chapter; otherwise the component keeps whatever
        // it showed before.
        if (data is Chapter)
        {
            _chapterTitle.Setup(data as Chapter);
        }

        Debug.Log(_controller.currentLocation);

        // Over chapter selection, the title appears at its final state straight away instead of
        // animating in.
        if (_controller.currentLocation is ViewChapterSelection)
        {
            _animation.SampleAndHold("ChapterTitleShow", 1f);
            OnShowComplete();
        }
        else
        {
            float delay = _animation.Play("ChapterTitleShow");
            Invoke("OnShowComplete", delay);
        }
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();
        Invoke("CloseView", _hideDelay);
    }

    protected override void OnHideStart()
    {
        if (_forceClose)
        {
            OnHideComplete();
        }
        else
        {
            float delay = _animation.Play("ChapterTitleHide");
            Invoke("OnHideComplete", delay);
        }
    }

    protected override void OnHideComplete()
    {
        EventManager.StopListening("Pause", OnPause);
        base.OnHideComplete();
    }

    private void CloseView()
    {
        CloseOverlay(this);
    }

    /// <summary>
    /// On Pause: a running hide finishes at once. During showing, the show is completed and the
    /// view closes without animation. In any other state it also closes without animation.
    /// </summary>
    private void OnPause(string parameters, TimeLineEventData e)
    {
        if (state == ViewState.Hiding)
        {
            CancelInvoke("OnHideComplete");
            OnHideComplete();
        }
        else if (state == ViewState.Showing)
        {
            CancelInvoke("OnShowComplete");
            OnShowComplete();
            _forceClose = true;
            CloseOverlay(this);
        }
        else
        {
            _forceClose = true;
            CloseOverlay(this);
        }
    }
}
