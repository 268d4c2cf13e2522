/*
 * Runs a location view that plays its show and hide clips and calls the base completion methods
 * once each clip's length has passed. It keeps the chapter index it was shown with and, on back,
 * returns to the menu at that chapter. The back button acts only while the view is preparing or
 * visible.
 */
using UnityEngine;
using UnityEngine.UI;
using UView;
using DG.Tweening;

public class ViewAbout : AbstractLocationView
{
    [SerializeField]
    private Button _buttonBack;

    private int _browsingChapterIndex;
    private ViewAnimationController _animation;

    protected override void OnCreate()
    {
        _animation = GetComponent<ViewAnimationController>();
        // Starts the view on the first frame of its show clip.
        _animation.SampleAndHold("AboutShow", 0f);

        _buttonBack.onClick.AddListener(HandleBackPressed);
    }

    protected override void OnShowStart(object data = null)
    {
        AnalyticsController.Instance.TrackScreen("About");

        // The show data must be a boxed int.
        _browsingChapterIndex = (int)data;

        float duration = _animation.Play("AboutShow");
        Invoke("OnShowComplete", duration);
    }

    protected override void OnHideStart()
    {
        float duration = _animation.Play("AboutHide");
        Invoke("OnHideComplete", duration);
    }

    public override int GetSiblingIndex(Transform viewParent, ViewDisplayMode displayMode)
    {
        return -1;
    }
    
    protected override void OnBack()
    {
        ChangeLocation<ViewMenu>(_browsingChapterIndex);
    }

    private void HandleBackPressed()
    {
        if(state != ViewState.Preparing && state != ViewState.Visible)
        {
            return;
        }

        OnBack();
    }
}
