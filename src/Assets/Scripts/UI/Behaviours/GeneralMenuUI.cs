/*
 * Fades a menu panel in and out through its CanvasGroup: ShowGeneralMenu and CloseGeneralMenu only
 * set a target alpha and raise mAnimating, and Update eases the alpha toward that target each
 * frame. Input is switched on as soon as the menu opens, but switched off only when the fade-out
 * reaches its target. The timer's pause state at opening is stored in mAlreadyPaused and reset
 * when closing ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class GeneralMenuUI : MonoBehaviour
{
    protected enum Status
    {
        Closed = 0,
        MainMenu, About, Settings
    }

    protected Timeline timeline;
    protected Status mState = Status.Closed;
    protected bool mTranscriptOn = false;
    protected bool mAnimating = false;
    protected bool mAlreadyPaused = false;
    protected CanvasGroup canvasGroup;
    protected float mAlpha;

    public void ShowGeneralMenu()
    {
        if (mState == Status.Closed)
        {
            mAlreadyPaused = TimerEventListener.IsPaused();
            mState = Status.MainMenu;
            mAlpha = 1f;
            mAnimating = true;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
    }

    public void CloseGeneralMenu()
    {
        if (mState == Status.MainMenu)
        {
            mAlpha = 0f;
            mAnimating = true;
            mState = Status.Closed;
        }
    }

    public void ToggleTranscript()
    {
        mTranscriptOn = !mTranscriptOn;
    }

    public void OpenSettingsPage()
    {
    }

    public void OpenAboutPage()
    {
    }

    private void Awake()
    {
        if (timeline == null)
        {
            timeline = FindObjectOfType<Timeline>();
        }


        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    private void Update()
    {
        if (mAnimating)
        {
            // Each frame covers 15% of the remaining gap, e.g. from 0 toward 1: 0.15, then 0.2775,
            // then about 0.386. Lerp alone only approaches the target, so the check below snaps to
            // it within 0.01 and ends the animation.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, mAlpha, 0.15f);

            if (Mathf.Abs(canvasGroup.alpha - mAlpha) < 0.01f)
            {
                canvasGroup.alpha = mAlpha;
                mAnimating = false;

                if (mState == Status.Closed)
                {
                    mAlreadyPaused = false;
                    canvasGroup.interactable = false;
                    canvasGroup.blocksRaycasts = false;
                }
            }
        }
    }
}
