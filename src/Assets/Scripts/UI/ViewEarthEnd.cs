/*
 * Overlay that fades in a text panel and later a continue button timed against the current
 * voice-over. On continue, it fades everything out, then closes and reports its timeline event
 * complete. Update drives every fade from _time, _btnTime and FadeoutTime, with _opening, _fadeBtn
 * and _closing marking the phases.
 */
using SoundLib;
using UnityEngine;
using UnityEngine.UI;
using UView;

public class ViewEarthEnd : AbstractView
{
    [SerializeField] private Button _buttonContinue;

    private ViewAnimationController _animation;
    private TimeLineEventData _event;
    private CanvasGroup _canvas, _group;
    float _time, _btnTime;
    bool _closing;
    bool _frontCameraEnabled;
    float FadeoutTime = 1.5f;
    bool _opening = true;
    private bool _fadeBtn = true;

    protected override void OnCreate()
    {
        _buttonContinue.onClick.AddListener(HandleNextPressed);
        _group = transform.Find ("Group").GetComponent<CanvasGroup>();
        _canvas = transform.Find("EndTextPanel").GetComponent<CanvasGroup>();
        _canvas.alpha = 0f;
        _group.alpha = 0f;
        _time = Time.time;

        SoundController sc = SoundController.Instance;
        Sound vo = sc.GetCurrentVO();
        // The button fade starts at creation time plus the voice-over's remaining time minus 6.5
        // s, floored at 0. For example, 10 s left means it starts 3.5 s after creation; with no
        // voice-over it starts at once.
        if(vo != null)
            _btnTime = Mathf.Max(0,vo.GetRemainingTime() - 6.5f) + _time;
        else
            _btnTime = _time;

    }

    private void Update()
    {

        float elapsed = Time.time - _time;
        float alpha = elapsed / FadeoutTime;

        // The panel and button fades run in the same frames until each passes alpha 1. The closing
        // branch runs only after both have stopped, which HandleNextPressed forces.
        if (_opening || _fadeBtn)
        {
            if (_opening)
            {
                _opening = (alpha <= 1f);

                alpha = Easing.easeWithType(EasingType.EaseInOutSine, Mathf.Clamp01(alpha));
                _canvas.alpha = alpha;
            }
            if (_fadeBtn)
            {
                elapsed = Time.time - _btnTime;
                alpha = elapsed / FadeoutTime;
                _fadeBtn = (alpha <= 1f);

                alpha = Easing.easeWithType(EasingType.EaseInOutSine, Mathf.Clamp01(alpha));
                _group.alpha = alpha;
            }
        }
        else if (_closing)
        {
            // The panel alpha eases down from 1 as elapsed approaches FadeoutTime.
            alpha = Easing.easeWithType(EasingType.EaseInOutSine, 1f-alpha);
            _canvas.alpha = alpha;
            if (elapsed > FadeoutTime)
            {
                _closing = false;
                CloseOverlay(this);
                // Relies on _event having been set by OnShowStart.
                _event.parentEpisode.OnEventComplete(_event.uid);
            }
            else if (!_frontCameraEnabled && FadeoutTime - elapsed < 0.6f)
            {
                _frontCameraEnabled = true;
                EventManager.TriggerEvent("EnableChildrenOfStar", "1.7", null);
            }
        }
        else
            return;
    }



    protected override void OnShowStart(object data = null)
    {
        _event = data as TimeLineEventData;
        OnShowComplete();
    }

    private void HandleNextPressed()
    {
        SoundController sc = SoundController.Instance;
        Sound vo = sc.GetCurrentVO();
        if(vo != null)
            FadeoutTime = vo.GetRemainingTime() + 0.6f;
        
        EventManager.TriggerEvent("FadeToDark", string.Empty, null);
        _group.alpha = 0f;
        Destroy( _buttonContinue.gameObject );
        sc.FadeoutSoundEffect("music_future", FadeoutTime - 0.6f);
        sc.FadeoutSoundEffect("background_loop_2", FadeoutTime - 0.6f);
        sc.FadeoutSoundEffect("sfx_earth", FadeoutTime - 0.6f);
        // Resetting _time makes Update measure the closing fade from the moment of the press.
        _time = Time.time;
        _opening = false;
        _closing = true;
        _fadeBtn = false;
    }
}
