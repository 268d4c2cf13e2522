/*
 * Lists a transcript entry for each playhead chapter, built once from the Timeline on creation. It
 * returns to the menu with the chapter index received as show data.
 */
using UnityEngine;
using UnityEngine.UI;
using UView;
using DG.Tweening;
using TMPro;


public class ViewTranscripts : AbstractLocationView
{
	// Serialized Fields
	// ------------------------------------------------

	// View Components
	[SerializeField] Button _buttonBack;
	[SerializeField] RectTransform _containerChapters;
	[SerializeField] ComponentTranscriptChapter _prefabChapter;
	

	// Private Fields
	// ------------------------------------------------
	ViewAnimationController _animation;
	int _browsingChapterIndex;
	

	// View Management
	// ------------------------------------------------

	protected override void OnCreate ()
	{

		_animation = GetComponent<ViewAnimationController>();
		_animation.SampleAndHold("TranscriptsShow", 0f);

		_buttonBack.onClick.AddListener(HandleBackPressed);

		// create transcripts from chapters
		var timeline = FindObjectOfType<Timeline>();
		for(int i=0, l=timeline.GetPlayheadChapterCount(); i<l; i++) {
			// One prefab instance per playhead chapter, parented to the container and set up with
			// that chapter.
			var chapterUI = Instantiate<ComponentTranscriptChapter>(_prefabChapter, _containerChapters);
			chapterUI.Setup(timeline.GetPlayheadChapter(i));
		}

	}

	protected override void OnShowStart (object data=null)
	{

		// intialise tracking for this screen
		Singleton<AnalyticsController>.Instance.TrackScreen("Transcripts");

		// The show data must be a boxed int; null or another type throws.
		_browsingChapterIndex = (int)data;

		var duration = _animation.Play("TranscriptsShow");
		Invoke("OnShowComplete", duration);

	}

	protected override void OnHideStart ()
	{
		var duration = _animation.Play("TranscriptsHide");
		Invoke("OnHideComplete", duration);
	}

	public override int GetSiblingIndex (Transform viewParent, ViewDisplayMode displayMode)
	{
		return -1;
	}
	
	
	// Events
	// ------------------------------------------------
	
	protected override void OnBack ()
	{
		ChangeLocation<ViewMenu>(_browsingChapterIndex);
	}

	void HandleBackPressed ()
	{
		// Back is accepted while fully visible and also while still fading in.
		if(state != ViewState.Visible && state != ViewState.FadingIn)
			return;

		OnBack();
	}
}
