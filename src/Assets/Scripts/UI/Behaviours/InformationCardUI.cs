/*
 * Shows one info card's title and body, fetched by index from the linked InformationCardListUI.
 * Show and hide switch input at once and set targetAlpha, and Update eases the alpha 8% of the
 * remaining way toward it each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class InformationCardUI : MonoBehaviour
{

    public InformationCardListUI CardListUI;

    public Text TitleText;
    public Text BodyText;

    private CanvasGroup canvasGroup;

    private float targetAlpha;

    private void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    private void Update()
    {
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, targetAlpha, .08f);
    }

    public void ShowInformationCard(int infoCardIndex)
    {
        InfoCard card = CardListUI.GetCard(infoCardIndex);

        TitleText.text = card.Title;
        BodyText.text = card.BodyText;

        targetAlpha = 1.0f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }

    public void HideInformationCard()
    {
        targetAlpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }
}
