/*
 * Runs the star-face photo screen. It animates in, lets the user photograph the star actor,
 * previews and saves the photo, then leaves for the end screen or back to the timeline. A photo
 * passes from HandleCameraPressed through the TakePhotoController callbacks HandlePhotoTaken and
 * HandleSavePhotoComplete. _lockButtons blocks every button from the camera press until the
 * restore animation has finished. _restoreChapter, set from the show data, and the controller's
 * last location decide where OnBack goes.
 */
using UnityEngine;
using UnityEngine.UI;
using UView;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

public class ViewStarFace : AbstractLocationView
{

	// Serialized Fields
	// ------------------------------------------------

	// View Components
	[SerializeField] Button _buttonCamera;
	[SerializeField] Button _buttonRetake;
	[SerializeField] Button _buttonDone;
	[SerializeField] Button _buttonClose;
	[SerializeField] GameObject _containerButtons;
	[SerializeField] GameObject _containerHashTag;
	[SerializeField] ComponentCameraPreview _photoPreview;
	[SerializeField] Image _imageFlash;

	// Private Fields
	// ------------------------------------------------
	ViewAnimationController _animation;
	/// <summary>
	/// Set on a camera press and for the whole of RoutineDelayAnimation; while true, the camera,
	/// retake and done handlers return early.
	/// </summary>
	bool _lockButtons;
	/// <summary>
	/// Set only by Done, so that OnHideStart plays the button-hiding variant of the hide animation.
	/// </summary>
	bool _hideButtons;
	/// <summary>
	/// Chapter index passed in as show data, or -1 when none was given; -1 sends OnBack to the end
	/// screen instead of the timeline.
	/// </summary>
	int _restoreChapter;
	
	
	// View Setup
	// ------------------------------------------------

	protected override void OnCreate ()
	{

		_animation = GetComponent<ViewAnimationController>();
		// Holds the show animation at time 0 so the view starts in its pre-show pose until
		// RoutineShow plays it.
		_animation.SampleAndHold("StarFaceShow", 0f);

		_buttonCamera.onClick.AddListener(HandleCameraPressed);
		_buttonRetake.onClick.AddListener(HandleRetakePressed);
		_buttonDone.onClick.AddListener(HandleDonePressed);
		_buttonClose.onClick.AddListener(OnBack);
		
		_buttonCamera.gameObject.SetActive(true);
		_buttonClose.gameObject.SetActive(true);
		_containerButtons.gameObject.SetActive(false);
		_containerHashTag.gameObject.SetActive(false);
		_imageFlash.gameObject.SetActive(false);
		_photoPreview.gameObject.SetActive(false);
	}

	protected override void OnShowStart (object data=null)
	{

		if(data!=null) {
			// The show data must be a boxed int here; any other non-null type makes the cast
			// throw.
			_restoreChapter = (int)data;
		} else {
		    _restoreChapter = -1;
		}
		
		// intialise tracking for this screen
		Singleton<AnalyticsController>.Instance.TrackScreen("Star Face");

		// start the show sequence
		StartCoroutine(RoutineShow());
	}
	
	IEnumerator RoutineShow()
	{

		yield return null;
		yield return null;
		yield return null;

		float duration = _animation.Play("StarFaceShow");
		Invoke("OnShowComplete", duration);
	}

	protected override void OnHideStart ()
	{		
		
		// The star fade below reuses this duration, so the actor fades out in step with the chosen
		// hide animation.
		var duration =
		    _hideButtons ?
		    _animation.Play("StarFaceHideButtons") :
		    _animation.Play("StarFaceHide");

		var star = ActorPool.FindActor<StarChild>() as StarChild;
		if(star != null) {
		    star.Fadeout(duration);
		}
		
		Invoke("OnHideComplete", duration);
	}
	
	protected void returnToTimeline() {
		// Coming from the welcome-back view goes to chapter selection instead of returning there;
		// both paths pass the saved chapter.
		if(this._controller.lastLocation == typeof(ViewWelcomeBack)) {
			ChangeLocation<ViewChapterSelection>(_restoreChapter);
		} else {
		    ChangeLocation(this._controller.lastLocation, _restoreChapter);
		}
	}
	
	protected override void OnBack ()
	{
		// Locks the buttons for good, because this screen is being left; nothing here clears the
		// lock again.
		_lockButtons = true;

		// Three exits: from chapter selection, or with no restore chapter (-1), it crossfades the
		// music over 3 seconds and goes to the end view; otherwise it fades the star over 2
		// seconds, clears pooled sound effects and returns to the timeline.
		if(this._controller.lastLocation == typeof(ViewChapterSelection)) {
		    // fadeout for end
		    var s = Singleton<SoundController>.Instance;
		    s.FadeoutSoundEffect("music_starface", 3f);
		    s.playSound("music_endcard");
		    s.FadeInSoundEffect("music_endcard", 3f);
		    ChangeLocation<ViewEnd>();
		} else if(_restoreChapter != -1) {
		    var star = ActorPool.FindActor<StarChild>() as StarChild;
		    if(star != null) {
		        star.Fadeout(2f);
		    }
		    ActorPool.ClearActors<SoundLib.SoundEffect>();
		    returnToTimeline();
		} else {
		    // fadeout for end
		    var s = Singleton<SoundController>.Instance;
		    s.FadeoutSoundEffect("music_starface", 3f);
		    s.playSound("music_endcard");
		    s.FadeInSoundEffect("music_endcard", 3f);
		    ChangeLocation<ViewEnd>();
		}
	}
	
	
	// Events
	// ------------------------------------------------
	
	void HandleCameraPressed ()
	{
		if(_lockButtons || state != ViewState.Visible)
			return;
		
		// track event
		Singleton<AnalyticsController>.Instance.TrackButton("Take Photo");

		_lockButtons = true;
		// Poses the view in the pre-photo state before the capture; the lock stays on until
		// HandleSavePhotoComplete's restore animation ends.
		_animation.SampleAndHold("StarFacePrePhoto");

		// prepare for photo, take a photo
		var star = ActorPool.FindActor<StarChild>() as StarChild;
		// Switches the star to full-resolution rendering for the capture; HandlePhotoTaken
		// switches it back.
		star.RenderFrameInFullResolution();

		Singleton<TakePhotoController>.Instance.TakePhoto(HandlePhotoTaken);
	}
	
	void HandlePhotoTaken (Texture2D texture)
	{
		// Hides the hashtag before the preview shows the captured texture.
		_containerHashTag.gameObject.SetActive(false);

		// show preview
		_photoPreview.Show(texture);

		// return star to normal, enable ui
		var star = ActorPool.FindActor<StarChild>() as StarChild;
		star.ResetFrameResolution();

		// track save photo event
		Singleton<AnalyticsController>.Instance.TrackButton("Save");

		// save photo in background
		Singleton<TakePhotoController>.Instance.SavePhoto(HandleSavePhotoComplete);
	}

	IEnumerator RoutineTakePhoto()
	{
		var time = _animation.Play("StarFaceTakePhoto");
		yield return new WaitForSeconds(time);
		_lockButtons = false;
	}

	void HandleSavePhotoComplete ()
	{
		// Runs once saving finishes; the buttons stay locked until the restore animation, started
		// after 7 frames (the loop runs frames + 1 times), has played.
		_photoPreview.Hide();
		StartCoroutine(RoutineDelayAnimation("StarFaceRestoreButtons", 6));
	}
	

	void HandleRetakePressed ()
	{
		if(_lockButtons || state != ViewState.Visible)
			return;
		
		// track event
		Singleton<AnalyticsController>.Instance.TrackButton("Retake");

		// Cancels the preview; the restore-cancel animation starts after 3 frames and unlocks the
		// buttons when it ends.
		_photoPreview.HideCancel();
		StartCoroutine(RoutineDelayAnimation("StarFaceRestoreButtonsCancel", 2));
	}

	void HandleDonePressed ()
	{
		if(_lockButtons || state != ViewState.Visible)
			return;
		
		// track event
		Singleton<AnalyticsController>.Instance.TrackButton("Done");

		_hideButtons = true;
		// Done reuses the back logic, with _hideButtons switching the hide animation.
		OnBack();
	}

	/// <summary>
	/// Locks the buttons, waits frames + 1 frames (6 gives 7 yields), plays the named animation,
	/// waits its duration, unlocks, then calls onComplete if one was given.
	/// </summary>
	IEnumerator RoutineDelayAnimation (string animatonName, int frames, System.Action onComplete=null)
	{
		_lockButtons = true;

		for(int i=0; i<=frames; i++)
			yield return null;

		var duration = _animation.Play(animatonName);
		yield return new WaitForSeconds(duration);
		_lockButtons = false;

		if(onComplete != null)
			onComplete();
	}
}
