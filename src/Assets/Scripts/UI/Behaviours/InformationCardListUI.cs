/*
 * Shows a chapter overview panel and a grid of info-card buttons for the current or a chosen
 * chapter. Timeline events drive it: chapter changes refresh the labels, and from chapter 2 onward
 * they also start an overview. The panel appears at full alpha and fades out over fadeOutTime
 * seconds of timer time, after which the zoomed timer, button grid and back panel appear.
 * SlideTransition swaps chapters by sliding the content off-screen, refilling it and sliding it
 * back.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class InformationCardListUI : MonoBehaviour
{
    CanvasGroup canvasGroup;
    private Timeline timeline;
    private InfoCardList infoCardList;

    [SerializeField]
    private InformationCardUI informationCard;

    [SerializeField]
    private Text chapterIndex;
    [SerializeField]
    private Text chapterTitle;
    [SerializeField]
    private Text timeValue;
    [SerializeField]
    private Text timeUnit;

    [SerializeField]
    private Text largeTimeValue;
    [SerializeField]
    private Text largeTimeUnit;
    [SerializeField]
    private CanvasGroup largeTimerGroup;
    [SerializeField]
    private CanvasGroup zoomedTimerGroup;

    [SerializeField]
    private GameObject backPanel;

    public Button[] Buttons;
    public GameObject ButtonGrid;
    public Transform ContentContainer;

    /// <summary>
    /// Timer time at which the overview fade began; Update measures the fade from here.
    /// </summary>
    private float mStartTime;
    /// <summary>
    /// True while the overview fade runs; set by TriggerChapterOverview and cleared by Update at
    /// the end or by Pause.
    /// </summary>
    private bool mFadeOutTimerPanel;

    public float fadeOutTime = 2.0f;

    // Use this for initialization
    void Awake()
    {
        // Starts hidden and click-through, with both timer groups and the button grid hidden until
        // an overview finishes.
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        largeTimerGroup.alpha = 0;
        zoomedTimerGroup.alpha = 0;

        ButtonGrid.SetActive(false);

        timeline = FindObjectOfType<Timeline>();
    }

    void OnEnable()
    {
        // Paired with the StopListening calls in OnDisable, so a disabled panel stops reacting to
        // timeline events.
        EventManager.StartListening("Pause", Pause);
        EventManager.StartListening("ChapterChange", UpdateUIContent);
        EventManager.StartListening("EnterNewChapter", UpdateUIContent);
        EventManager.StartListening("TriggerChapterOverview", TriggerChapterOverview);
    }

    void OnDisable()
    {
        EventManager.StopListening("Pause", Pause);
        EventManager.StopListening("ChapterChange", UpdateUIContent);
        EventManager.StopListening("EnterNewChapter", UpdateUIContent);
        EventManager.StopListening("TriggerChapterOverview", TriggerChapterOverview);
    }

    void Update()
    {
        if (mFadeOutTimerPanel)
        {
            // Fraction of the fade elapsed; e.g. 1 s into a 2 s fade gives 0.5 and alpha sqrt(0.5)
            // ≈ 0.71. The square root keeps the panel mostly opaque early and drops it quickly
            // near the end.
            float percentage = (TimerEventListener.GetElapsedSeconds() - mStartTime) / fadeOutTime;
            canvasGroup.alpha = Mathf.Sqrt(1 - Mathf.Clamp01(percentage));

            // At the end the panel turns invisible and click-through, and the zoomed timer, button
            // grid and back panel take its place.
            if (percentage >= 1f)
            {
                canvasGroup.alpha = 0;
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
                zoomedTimerGroup.alpha = 1.0f;
                mFadeOutTimerPanel = false;
                ButtonGrid.SetActive(true);
                backPanel.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Restarts the fade clock, shows the panel at full alpha and hides the controls that Update
    /// reveals at the end. The timeline event, when present, is reported complete straight away
    /// rather than after the fade.
    /// </summary>
    protected void TriggerChapterOverview(string parameters, TimeLineEventData e)
    {
        mStartTime = TimerEventListener.GetElapsedSeconds();
        canvasGroup.alpha = 1f;
        mFadeOutTimerPanel = true;

        zoomedTimerGroup.alpha = 0;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;

        backPanel.SetActive(false);
        ButtonGrid.SetActive(false);

        if (e != null)
        {
            e.parentEpisode.OnEventComplete(e.uid);
        }
    }

    public void Pause(string param, TimeLineEventData eventData)
    {
        // Acts only mid-fade: stops it with the panel fully shown along with the zoomed timer and
        // button grid, while the back panel stays hidden.
        if (mFadeOutTimerPanel)
        {
            canvasGroup.alpha = 1f;
            zoomedTimerGroup.alpha = 1.0f;
            mFadeOutTimerPanel = false;
            ButtonGrid.SetActive(true);
        }
    }

    public void UpdateUIContent(string parameters, TimeLineEventData e)
    {
        // parameters holds the chapter number as text; empty text does nothing, and text that is
        // not an integer makes int.Parse throw after the labels have been updated.
        if (parameters.Length > 0)
        {
            SetUIForChapter(timeline.GetCurrentChapter());

            int currentChapter = int.Parse(parameters);

            // Chapters below 2 only refresh labels; e.g. "3" also starts the overview fade.
            if (currentChapter >= 2)
            {
                TriggerChapterOverview(parameters, e);
            }
        }
    }

    /// <summary>
    /// Fills both the normal and the large timer labels with the chapter's start time.
    /// </summary>
    private void SetUIForChapter(Chapter ch)
    {
        chapterIndex.text = ch.GetIndex();
        chapterTitle.text = ch.GetTitle();

        var time = ch.GetTime().GetStartTime();
        timeValue.text = time.GetValue();
        largeTimeValue.text = timeValue.text;
        timeUnit.text = time.unit.ToString();
        largeTimeUnit.text = timeUnit.text;
    }

    /// <summary>
    /// Fills buttons and labels from the current chapter and shows the panel at once, with no fade.
    /// </summary>
    public void ShowInfoCardList()
    {
        SetInfo(timeline.GetCurrentChapter().GetInfoCardList());
        SetUIForChapter(timeline.GetCurrentChapter());

        canvasGroup.interactable = true;
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = true;
    }

    public void HideInfoCardList()
    {
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// index must be below the card count of the list last passed to SetInfo, and SetInfo must have
    /// run first, or the lookup throws.
    /// </summary>
    public InfoCard GetCard(int index)
    {
        return infoCardList.cards[index];
    }

    public Coroutine TransitionToIndex(int newIndex, bool right)
    {
        return StartCoroutine(SlideTransition(newIndex, right));
    }

    /// <summary>
    /// right = true exits toward -1080 and re-enters from +1080, each slide taking 0.25 s. An index
    /// with no chapter leaves the content unchanged but still plays both slides.
    /// </summary>
    public System.Collections.IEnumerator SlideTransition(int newIndex, bool right)
    {
        Debug.LogFormat("SlideTransition from {0} direction {1}", newIndex, right);

        float offPosition = right ? -1080 : 1080;

        Tweener offTween = ContentContainer.DOLocalMoveX(offPosition, .25f).SetEase(Ease.Linear);
        yield return offTween.WaitForCompletion();

        Chapter newChapter = timeline.GetChapter(newIndex);
        if (newChapter != null)
        {
            SetInfo(newChapter.GetInfoCardList());
            SetUIForChapter(newChapter);
        }

        // Jumps to the side opposite the exit, so the new content continues the same motion back
        // to 0.
        ContentContainer.localPosition = new Vector3(-offPosition, 0, 0);

        Tweener onTween = ContentContainer.DOLocalMoveX(0, .25f).SetEase(Ease.Linear);
        yield return onTween.WaitForCompletion();
    }

    /// <summary>
    /// Shows one button per card up to Buttons.Length; e.g. 6 buttons and 4 cards label buttons 0–3
    /// and hide 4–5, while cards beyond the button count get no button.
    /// </summary>
    public void SetInfo(InfoCardList newInfoCardList)
    {
        infoCardList = newInfoCardList;

        for (int i = 0; i < Buttons.Length; ++i)
        {
            Button btn = Buttons[i];

            btn.gameObject.SetActive(i < infoCardList.cards.Length);

            if ( i < infoCardList.cards.Length) {
                btn.GetComponentInChildren<Text>().text = infoCardList.cards[i].ButtonText;
            }
        }
    }
}
