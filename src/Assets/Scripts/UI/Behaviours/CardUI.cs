/*
 * Shows a card once: the timeline event "ShowHotspotCard" fades its CanvasGroup in, and the close
 * button fades it out. One state field drives this, moving from Hidden through FadeIn, Opened and
 * FadeOut to Finished, and Update animates alpha from the time stored when each fade began.
 * Because nothing returns the state to Hidden, later show events only log a message.
 * CanBeDestroyed reports true once the fade out has finished.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Card that fades in when the timeline fires "ShowHotspotCard" and fades out when its close button is clicked.
/// </summary>
public class CardUI : Actor
{
    /// <summary>
    /// mState starts at Hidden, the enum's zero value.
    /// </summary>
    public enum Status
    {
        Hidden,
        FadeIn,
        Opened,
        OnWebview,
        FadeOut,
        Finished
    }

    protected Status mState;
    protected Image mPanel;
    protected Button mCloseButton;
    protected Text mTitleText;
    protected Text mContentText;
    protected string mExternalLink = "https://google.com";
    private float mTime;
    private CanvasGroup mGroup;

    public float transitionTime = 0.5f;

    private void OnBtnClick()
    {
        // Clicks during a fade or before the card is shown are ignored.
        if (mState == Status.Opened)
        {
            mTime = Time.time;
            mState = Status.FadeOut;
        }
    }

    void OnEnable()
    {
        bindDefaultEvents();
        EventManager.StartListening("ShowHotspotCard", ShowCard);
    }

    void OnDisable()
    {
        unbindDefaultEvents();
        EventManager.StopListening("ShowHotspotCard", ShowCard);
    }

    private void Awake()
    {
        // Looks up CloseBtn, CardHolder/CardTitle and CardHolder/CardContent by name, so renaming
        // these children breaks Awake.
        mCloseButton = transform.Find("CloseBtn").GetComponent<Button>();
        mCloseButton.onClick.AddListener(OnBtnClick);
        mPanel = GetComponent<Image>();
        mGroup = GetComponent<CanvasGroup>();
        mGroup.alpha = 0;

        var cardHolder = transform.Find("CardHolder");
        mTitleText = cardHolder.Find("CardTitle").GetComponent<Text>();
        mContentText = cardHolder.Find("CardContent").GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        if (mPaused) return;

        if (mState == Status.FadeIn)
        {
            // The ratio is time since the fade began over transitionTime, capped at 1; with 0.5 s,
            // 0.25 s in gives 0.5.
            float ratio = Mathf.Min(1, (Time.time - mTime) / transitionTime); 
            mGroup.alpha = Easing.easeWithType(EasingType.EaseOutQuad, ratio);
            if (ratio >= 1)
            {
                mState = Status.Opened;
                mGroup.alpha = 1;
            }
        }
        else if (mState == Status.FadeOut)
        {
            float ratio = Mathf.Min(1, (Time.time - mTime) / transitionTime);
            // Passes 1 - ratio so the eased alpha runs from 1 down to 0.
            mGroup.alpha = Easing.easeWithType(EasingType.EaseInQuad, 1.0f - ratio);
            if (ratio >= 1)
            {
                mState = Status.Finished;
                mGroup.alpha = 0;
            }
        }
    }

    public void SetCardContent(string title, string content, string link)
    {
        mTitleText.text = title;

        mContentText.text = content;

        mExternalLink = link;
    }

    public void ShowCard(string parameters, TimeLineEventData e)
    {
        // Only a hidden card starts a fade in.
        if (mState == Status.Hidden)
        {
            mGroup.alpha = 0;
            mTime = Time.time;
            mState = Status.FadeIn;
        }
        else
        {
            Debug.Log("Hotspot card is not in Hidden state");
        }

        // Completion is reported even when the card is not shown, so the timeline does not wait on
        // it.
        e.parentEpisode.OnEventComplete(e.uid);
    }

    public override string GetActorName()
    {
        return "CardUI";
    }

    public override bool CanBeDestroyed()
    {
        return mState == Status.Finished;
    }
}
