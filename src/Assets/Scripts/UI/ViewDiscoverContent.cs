/*
 * Shows one question card's localised title and body, opened from ViewDiscoverQuestions with a
 * QuestionVO. Back returns to the questions list for the card's chapter. Each of the two link
 * buttons records the link in analytics and then opens a fixed address through OpenLink.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Localisation;
using UView;

public class ViewDiscoverContent : AbstractLocationView
{
    [SerializeField] private Button _buttonBack;
    [SerializeField] private Button _buttonCern;
    [SerializeField] private Button _buttonGoogle;
    [SerializeField] private TextMeshProUGUI _textTitle;
    [SerializeField] private TextMeshProUGUI _textBody;
    [SerializeField] private RectTransform _containerLinks;
    [SerializeField] private RectTransform _containerLearnMore;

    private QuestionVO _question;
    private ViewAnimationController _animation;

    protected override void OnCreate()
    {
        _animation = GetComponent<ViewAnimationController>();
        _animation.SampleAndHold("DiscoverContentShow", 0f);

        _buttonBack.onClick.AddListener(HandleBackPressed);
        _buttonCern.onClick.AddListener(HandleCernPressed);
        _buttonGoogle.onClick.AddListener(HandleGooglePressed);
    }

    protected override void OnShowStart(object data = null)
    {
        Singleton<AnalyticsController>.Instance.TrackScreen("Discover Content");
        // data must be a QuestionVO, because its card is read on the next line. Its chapterIndex
        // is kept for OnBack.
        _question = data as QuestionVO;

        _textTitle.text = LocalisationController.instance.GetString(_question.card.Title);
        _textBody.text = LocalisationController.instance.GetString(_question.card.BodyText);

        float delay = _animation.Play("DiscoverContentShow");
        Invoke("OnShowComplete", delay);
    }

    protected override void OnHideStart()
    {
        float delay = _animation.Play("DiscoverContentHide");
        Invoke("OnHideComplete", delay);
    }

    protected override void OnBack()
    {
        // Passing the chapter index back lets ViewDiscoverQuestions rebuild the same chapter's
        // list.
        ChangeLocation<ViewDiscoverQuestions>(_question.chapterIndex);
    }

    public override int GetSiblingIndex(Transform viewParent, ViewDisplayMode displayMode)
    {
        return -1;
    }

    private void HandleBackPressed()
    {
        // Back also responds while Showing; the link buttons respond only when Active.
        if (state != ViewState.Active && state != ViewState.Showing)
        {
            return;
        }

        OnBack();
    }

    private void HandleLinkPressed(ComponentLink link)
    {
        if (state != ViewState.Active)
        {
            return;
        }

        string url = LocalisationController.instance.GetString(link.link.Url);
        Singleton<AnalyticsController>.Instance.TrackLink(link.link.Name, url);
        OpenLink(url);
    }

    private void HandleCernPressed()
    {
        if (state != ViewState.Active)
        {
            return;
        }

        string url = "https://home.cern";
        Singleton<AnalyticsController>.Instance.TrackLink("Cern", url);
        OpenLink(url);
    }

    private void HandleGooglePressed()
    {
        if (state != ViewState.Active)
        {
            return;
        }

        string url = "https://artsandculture.google.com";
        Singleton<AnalyticsController>.Instance.TrackLink("Google Arts & Culture", "https://artsandculture.google.com");
        OpenLink(url);
    }

    private void OpenLink(string url)
    {
        // Application.OpenURL hands the address to the platform to open outside the app.
        Application.OpenURL(url);
    }
}
