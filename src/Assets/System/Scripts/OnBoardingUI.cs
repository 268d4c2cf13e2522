/*
 * Steps an onboarding card through welcome, headphone, ready and title pages, then fades it out
 * and destroys it. Awake shows the first body text and subscribes to two EventManager events. Each
 * ProceedOnBoarding event advances one page; the one received on the title page starts a fade
 * whose length comes from that event's parameter. Update runs the fade, and RemoveOnBoarding
 * destroys the card at once.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class OnBoardingUI : MonoBehaviour {

    /// <summary>Text for onboarding card.</summary>
    public string[] bodyContent;

    /// <summary>Status of the onboarding ui component.</summary>
	protected enum Status { Welcome, Headphone, ReadySet, TitleScreen, Fadeout };

    /// <summary>UI Components.</summary>
    [SerializeField] private RectTransform icon;
    [SerializeField] private RectTransform copyrightText;
    [SerializeField] private Text bodyText;
    [SerializeField] private Text titleText;

    /// <summary>Variables for checking state of the screen.</summary>
	private Status mState;
	private CanvasGroup canvasGroup;
	private float mDuration;
	private float mTime;
	private float mAlpha = 1f;


	//Awake
	private void Awake() {
        // bodyContent needs at least four entries, because the pages read indices 0 to 3.
        bodyText.text = bodyContent[0];
        mState = Status.Welcome;
        canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 1f;

		// Both handlers are removed again in OnDestroy, so a destroyed card leaves no listener
		// behind.
		EventManager.StartListening("ProceedOnBoarding", NextPage);
		EventManager.StartListening("RemoveOnBoarding", RemoveOnboardingUI);
	}


	//OnDestroy
	private void OnDestroy() {
		EventManager.StopListening("ProceedOnBoarding", NextPage);
		EventManager.StopListening("RemoveOnBoarding", RemoveOnboardingUI);
	}


	//Update
	private void Update() {
		
		// Desolve text and icon.

        if (mState == Status.Fadeout) {
			// Worked example: with mDuration 2 and 1 s elapsed, progress is 0.5, eased is 0.75 and
			// alpha is 0.25. The card is destroyed once eased reaches 1.
			var progress = Mathf.Min(1f, (Time.time - mTime) / mDuration);
			var eased = Easing.easeWithType(EasingType.EaseOutQuad, progress);
			canvasGroup.alpha = 1 - eased;
            if (eased >= 1f) {
				Debug.Log("Removing on boarding ui component");
				Destroy(gameObject);
			}
		}

	}


	/// <summary>RemoveOnboardingUI</summary>
	public void RemoveOnboardingUI(string parameters, TimeLineEventData e) {

		Debug.Log("Removing on boarding ui component");
		Destroy(gameObject);
		e.parentEpisode.OnEventComplete(e.uid);
	}


	/// <summary>NextPage</summary>
	public void NextPage(string parameters, TimeLineEventData e) {

		mTime = Time.time;
		// The parameter is read as seconds in invariant culture, so "1.5" parses the same on every
		// locale. Text that is not a number makes float.Parse throw before the event is reported
		// complete.
		mDuration = float.Parse(parameters, CultureInfo.InvariantCulture);
        e.parentEpisode.OnEventComplete(e.uid);

        if (mState == Status.Welcome) {
            
            mState = Status.Headphone;
            bodyText.text = bodyContent[1];
            icon.localScale = new Vector3(1f, 1f, 1f);
			
		} else if (mState == Status.Headphone) {
            
            mState = Status.ReadySet;
            // A zero x scale hides the icon without deactivating it.
            icon.localScale = new Vector3(0f, 1f, 1f);
            bodyText.text = bodyContent[2];
            
		} else if (mState == Status.ReadySet) {
            
            mState = Status.TitleScreen;
            titleText.gameObject.SetActive(true);
			bodyText.text = bodyContent[3];
			copyrightText.localScale = new Vector3(1f, 1f, 1f);
			
		} else if (mState == Status.TitleScreen) {
            
            // Only this last step starts the fade. Update uses the mTime and mDuration that were
            // stored by this same call.
            mState = Status.Fadeout;
			mAlpha = 0f;
		}
		 
	}



}
