/*
 * Lists the question cards of one chapter as buttons. Choosing one opens ViewDiscoverContent with
 * a QuestionVO that pairs the chapter index with the card. Back returns to ViewChapterSelection
 * with the same index, which that view reads as its int data.
 */
using UnityEngine;
using UnityEngine.UI;
using Localisation;
using UView;

public class ViewDiscoverQuestions : AbstractLocationView
{
    [SerializeField] private Button _buttonBack;
    [SerializeField] private RectTransform _containerQuestions;
    [SerializeField] private ComponentQuestion _prefabQuestion;

    private int _browsingChapterIndex;
    private ViewAnimationController _animation;

    protected override void OnCreate()
    {
        _animation = GetComponent<ViewAnimationController>();
        _animation.SampleAndHold("DiscoverQuestionsShow", 0f);

        _buttonBack.onClick.AddListener(HandleBackPressed);
    }

    protected override void OnShowStart(object data = null)
    {
        Singleton<AnalyticsController>.Instance.TrackScreen("Discover Questions");
        // data must be an int chapter index; the cast throws for anything else.
        _browsingChapterIndex = (int)data;
        Timeline timeline = FindObjectOfType<Timeline>();
        Chapter chapter = timeline.GetPlayheadChapter(_browsingChapterIndex);
        InfoCard[] cards = chapter.GetInfoCardList().cards;

        for (int i = 0, iLen = cards.Length; i < iLen; i++)
        {
            // One prefab is created per card under _containerQuestions. question is declared
            // inside the loop, so each lambda captures its own component.
            ComponentQuestion question = Instantiate(_prefabQuestion, _containerQuestions);
            question.Setup(cards[i]);
            question.button.onClick.AddListener(() => HandleQuestionPressed(question));
        }

        float delay = _animation.Play("DiscoverQuestionsShow");
        Invoke("OnShowComplete", delay);
    }

    protected override void OnHideStart()
    {
        float delay = _animation.Play("DiscoverQuestionsHide");
        Invoke("OnHideComplete", delay);
    }

    protected override void OnBack()
    {
        ChangeLocation<ViewChapterSelection>(_browsingChapterIndex);
    }

    public override int GetSiblingIndex(Transform viewParent, ViewDisplayMode displayMode)
    {
        return -1;
    }

    private void HandleBackPressed()
    {
        if (state != ViewState.Active && state != ViewState.Showing)
        {
            return;
        }

        OnBack();
    }

    private void HandleQuestionPressed(ComponentQuestion question)
    {
        if (state != ViewState.Active && state != ViewState.Showing)
        {
            return;
        }

        // Analytics records the card's English title, whatever language is current.
        Singleton<AnalyticsController>.Instance.TrackButton("Question", LocalisationController.instance.GetString(question.card.Title, "en"));
        ChangeLocation<ViewDiscoverContent>(new QuestionVO(_browsingChapterIndex, question.card));
    }
}
