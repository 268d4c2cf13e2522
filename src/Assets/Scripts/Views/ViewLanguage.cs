/*
 * Lets the user pick one of four languages and moves a highlight bar beside the chosen button.
 * Each button passes its language code to HandleLanguageClicked, which records analytics, applies
 * the language and slides the highlight. On show, the highlight jumps to the current language one
 * frame later, and the chapter index passed in is kept for the return to ViewMenu.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Localisation;
using DG.Tweening;
using UView;

public class ViewLanguage : AbstractLocationView
{
	[SerializeField]
	private Button _buttonBack = null;
	[SerializeField]
	private Button _buttonEnglish = null;
	[SerializeField]
	private Button _buttonFrench = null;
	[SerializeField]
	private Button _buttonGerman = null;
	[SerializeField]
	private Button _buttonItalian = null;
	[SerializeField]
	private RectTransform _selectionHighlight = null;

	/// <summary>
	/// Chapter index received on show and passed back to ViewMenu on back.
	/// </summary>
	private int _browsingChapterIndex;
	private ViewAnimationController _animation;

	protected override void OnCreate()
	{
		this._animation = base.GetComponent<ViewAnimationController>();
		// Set animator parameters.
		this._animation.SampleAndHold("LanguagesShow", 0f);

		// Buttons.
		this._buttonBack.onClick.AddListener(this.HandleBackPressed);
		this._buttonEnglish.onClick.AddListener(() => this.HandleLanguageClicked("en"));
		this._buttonFrench.onClick.AddListener(() => this.HandleLanguageClicked("fr"));
		this._buttonGerman.onClick.AddListener(() => this.HandleLanguageClicked("de"));
		this._buttonItalian.onClick.AddListener(() => this.HandleLanguageClicked("it"));
	}

	protected override void OnShowStart(object data = null)
	{
		// Waits one frame so button positions are laid out before the highlight copies one.
		this.StartCoroutine(this.RoutineWaitForUILayout());

		AnalyticsController.Instance.TrackScreen("Language");

		// Unpack arguments.
		this._browsingChapterIndex = (int)data;

		// Set display mode.
		float duration = this._animation.Play("LanguagesShow");

		// Wait for animation to complete.
		base.Invoke("OnShowComplete", duration);
	}

	private IEnumerator RoutineWaitForUILayout()
	{
		yield return null;
		// force makes the highlight jump instead of tweening.
		SetHighlight(LocalisationController.instance.currentLanguage, true);
	}

	protected override void OnHideStart()
	{
		// Set display mode.
		float duration = this._animation.Play("LanguagesHide");

		// Wait for animation to complete.
		base.Invoke("OnHideComplete", duration);
	}

	public override int GetSiblingIndex(Transform viewParent, ViewDisplayMode displayMode)
	{
		return -1;
	}

	protected override void OnBack()
	{
		this.ChangeLocation<ViewMenu>(this._browsingChapterIndex);
	}

	private void HandleBackPressed()
	{
		if (this.state != ViewState.Visible && this.state != ViewState.Entering) return;
		this.OnBack();
	}

	private void HandleLanguageClicked(string code)
	{
		// Clicks count while entering or visible, not while hiding.
		if (this.state != ViewState.Visible && this.state != ViewState.Entering) return;
		AnalyticsController.Instance.TrackButton("Language", code);
		ApplicationController.Instance.SetLanguage(code);

		this.SetHighlight(code, false);
	}

	private void SetHighlight(string code, bool force)
	{
		// Set highlight.
		Transform target = null;
		// Codes other than these four leave target null and the highlight unmoved.
		switch (code)
		{
			case "en":
				target = this._buttonEnglish.transform;
				break;
			case "fr":
				target = this._buttonFrench.transform;
				break;
			case "it":
				target = this._buttonItalian.transform;
				break;
			case "de":
				target = this._buttonGerman.transform;
				break;
		}

		if (target == null) return;

		// Set position of highlight.
		Vector3 targetPosition = this._selectionHighlight.position;
		// Only y comes from the button; the highlight keeps its own x and z.
		targetPosition.y = target.position.y;
		if (force)
		{
			this._selectionHighlight.position = targetPosition;
		}
		else
		{
			// Kills a running tween so quick clicks don't make two moves fight.
			this._selectionHighlight.DOKill();
			this._selectionHighlight.DOMove(targetPosition, 0.3f)
				.SetEase(Ease.InOutQuad);
		}
	}
}
