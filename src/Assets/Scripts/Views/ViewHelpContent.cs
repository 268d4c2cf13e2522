/*
 * Pages through help stages in a horizontal scroll, with one pagination dot per stage and
 * previous/next buttons. Buttons and the scroll are wired in OnCreate, and every scroll change
 * re-checks which buttons are enabled. Update reads the fractional scroll position each frame to
 * set how lit each dot is and how visible each panel's icon is. The chapter index passed on show
 * is handed back to ViewMenu when leaving.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UView;

public class ViewHelpContent : AbstractLocationView
{
	[Header("Components")]
	[SerializeField]
	private Button _buttonBack = null;
	[SerializeField]
	private Button _buttonPrev = null;
	[SerializeField]
	private Button _buttonNext = null;
	[SerializeField]
	private OnboardingHorizontalScroll _scroll = null;
	[SerializeField]
	private RectTransform _containerDots = null;
	[SerializeField]
	private ViewAnimationController _prefabDot = null;

	[Header("Data")]
	[SerializeField]
	private OnboardingStage[] _stages = null;

	/// <summary>
	/// Built with one dot per stage in the same order, so dot i stands for page i.
	/// </summary>
	private ViewAnimationController[] _dots;
	/// <summary>
	/// Chapter index received on show and passed back to ViewMenu on back.
	/// </summary>
	private int _browsingChapterIndex;
	private ViewAnimationController _animation;

	[SerializeField]
	[Range(0f, 1f)]
	private float _iconFade = 0.5f;

	protected override void OnCreate()
	{
		this._animation = base.GetComponent<ViewAnimationController>();
		// Set animator parameters.
		this._animation.SampleAndHold("HelpShow", 0f);

		// Subscribe.
		this._buttonBack.onClick.AddListener(this.HandleBackPressed);
		this._buttonPrev.onClick.AddListener(this.HandlePrevPressed);
		this._buttonNext.onClick.AddListener(this.HandleNextPressed);

		// Init scroll.
		this._scroll.Init(this._stages, 0);
		// Each page change re-evaluates the prev/next buttons.
		this._scroll.EventChanged += this.HandleScrollChanged;

		// Make dots.
		this._dots = new ViewAnimationController[this._stages.Length];
		for (int i = 0, l = this._stages.Length; i < l; i++)
		{
			ViewAnimationController instance = Instantiate(this._prefabDot, this._containerDots);
			this._dots[i] = instance;
		}

		// Update.
		this.UpdateButtons();
	}

	protected override void OnShowStart(object data = null)
	{
		AnalyticsController.Instance.TrackScreen("Help");

		// Unpack arguments.
		this._browsingChapterIndex = (int)data;

		// Set display mode.
		float duration = this._animation.Play("HelpShow");

		// Wait for animation to complete.
		base.Invoke("OnShowComplete", duration);
	}

	protected override void OnHideStart()
	{
		// Set display mode.
		float duration = this._animation.Play("HelpHide");

		// Wait for animation to complete.
		base.Invoke("OnHideComplete", duration);
	}

	protected override void Update()
	{
		base.Update();

		// Page dots.
		float scroll = this._scroll.scroll;
		for (int i = 0, l = this._dots.Length; i < l; i++)
		{
			// Dot weight is 1 minus the distance from the scroll position, e.g. scroll 1.25 gives
			// dot 1 0.75, dot 2 0.25 and dot 0 -0.25.
			float diff = Mathf.Abs(scroll - i);
			ViewAnimationController dot = this._dots[i];
			dot.SampleAndHold("PaginationDotOn", 1f - diff);
		}

		// Image fade.
		for (int i = 0, l = this._scroll.displays.Length; i < l; i++)
		{
			ComponentOnboardingPanel panel = this._scroll.displays[i];
			// InverseLerp clamps to 0..1; with a fade of 0.5, a panel 0.25 away shows its icon at
			// 0.5 and one 0.5 or more away hides it.
			float diff = Mathf.InverseLerp(0f, this._iconFade, Mathf.Abs(scroll - panel.index));
			panel.iconAnimation.SampleAndHold("OnboardingIconShow", 1f - Mathf.Clamp01(diff));
		}
	}

	public override int GetSiblingIndex(Transform viewParent, ViewDisplayMode displayMode)
	{
		return -1;
	}

	protected override void OnBack()
	{
		this.ChangeLocation<ViewMenu>(this._browsingChapterIndex);
	}

	protected void HandleScrollChanged(AbstractHoriztonalDataScroll<OnboardingStage, ComponentOnboardingPanel> sender, int index)
	{
		this.UpdateButtons();
	}

	private void HandleBackPressed()
	{
		// Presses count while the view is entering too, but not while it is hiding or hidden.
		if (this.state != ViewState.Visible && this.state != ViewState.Entering) return;
		this.OnBack();
	}

	private void HandlePrevPressed()
	{
		if (this.state != ViewState.Visible && this.state != ViewState.Entering) return;
		// The index is not clamped here; UpdateButtons disables this button on the first page.
		this._scroll.MoveTo(this._scroll.childIndex - 1, 0.3f, Ease.OutQuad);
	}

	private void HandleNextPressed()
	{
		if (this.state != ViewState.Visible && this.state != ViewState.Entering) return;
		this._scroll.MoveTo(this._scroll.childIndex + 1, 0.3f, Ease.OutQuad);
	}

	private void UpdateButtons()
	{
		this._buttonPrev.GetComponent<DisableButton>().IsButtonEnabled = this._scroll.childIndex > 0;
		// With 4 stages, next is enabled for pages 0 to 2 and disabled on page 3.
		this._buttonNext.GetComponent<DisableButton>().IsButtonEnabled = this._scroll.childIndex < this._stages.Length - 1;
	}
}
