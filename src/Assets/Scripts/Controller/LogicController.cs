/*
 * Sequences a chapter-based experience by polling an AnimInterface every frame and turning its
 * commands into voiceovers, timeline animations and hotspot pauses. Chapter 0 waits for the intro.
 * Chapter 1 handles hand-trigger commands until the timeline expands. From chapter 2 on, the
 * controller asks the animation to proceed whenever the awaited voiceover or timeline is finished.
 * Static events from UIController and Hotspot update the wait flags, and mVoCount holds how many
 * voiceovers remain after the one playing.
 */
using UnityEngine;

public class LogicController : MonoBehaviour
{
    public UIController uiControl;
    public TimelineUIArchive timeline;
    public Hotspot hotspot;

    public AnimInterface animControl;

    /// <summary>
    /// 0 means the intro, 1 hand detection and 2 or more the proceed loop. -1 means finished, and
    /// Update then does nothing.
    /// </summary>
    protected int mChapter;
    protected int mVoCount;

    protected bool mWaitForVoiceover;
    protected bool mWaitForTimeline;
    protected bool mWaitForHotspot;
    protected bool mShouldProceed;
    protected AnimInterface.Action mWaitForAction;

    public bool skipIntro = true;

    private void voCallback(bool val)
    {
        // While voiceovers are queued, each callback starts the next one unless a hotspot is open;
        // in that case hotspotCallback starts it when the hotspot closes. Once the queue is empty,
        // a true value ends the voiceover wait.
        if (mVoCount > 0)
        {
            if (!mWaitForHotspot)
            {
                mVoCount--;
                uiControl.speakNextVoiceover();
            }
        }
        else
        {
            mWaitForVoiceover = !val;
        }
    }

    private void hotspotCallback(bool val)
    {
        // Opening a hotspot pauses the animation, and Update returns early until it closes.
        if (val)
        {
            mWaitForHotspot = true;
            animControl.pause();
        }
        else
        {
            mWaitForHotspot = false;
            // A queued voiceover that voCallback held back while the hotspot was open is started
            // here instead.
            if (mWaitForAction == AnimInterface.Action.Voiceover && mVoCount > 0)
            {
                mVoCount--;
                uiControl.speakNextVoiceover();
            }
            animControl.resume();
        }
    }

    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        UIController.VOCallbackEvent += new UIController.VOCallback(this.voCallback);
        Hotspot.HotspotEvent += new Hotspot.HotspotActionCallback(this.hotspotCallback);

        // Skipping the intro performs the same chapter-1 steps as Update's intro branch and also
        // enables the timeline.
        if (skipIntro)
        {
            mChapter = 1;
            animControl.enabled = true;
            uiControl.setCurrentChapter(1);
            uiControl.speakNextVoiceover();
            timeline.enabled = true;
        }
    }

    private bool switchAction(AnimInterface.Command cmd)
    {
        mWaitForAction = cmd.action;
        switch (cmd.action)
        {
            case AnimInterface.Action.Voiceover:
                if (cmd.count > 0)
                {
                    Debug.Log("Play voiceover: " + cmd.count);
                    // The count includes the voiceover started here, so a count of 3 leaves
                    // mVoCount = 2 for voCallback.
                    mVoCount = cmd.count - 1;
                    mWaitForVoiceover = true;
                    uiControl.speakNextVoiceover();
                }

                // Clearing mShouldProceed makes Update wait on the voiceover flag rather than
                // proceeding at once.
                mShouldProceed = false;
                return true;

            case AnimInterface.Action.Timeline:
                Debug.Log("Play timeline animation");
                mWaitForTimeline = true;
                timeline.enabled = true;
                timeline.showDetail = true;
                mShouldProceed = false;
                timeline.startAnimation();
                return true;

            case AnimInterface.Action.Next:
                mWaitForVoiceover = false;
                mWaitForTimeline = false;
                mShouldProceed = true;
                // Next sets mShouldProceed, so Update calls proceed again on the next frame
                // without waiting.
                mWaitForAction = AnimInterface.Action.None;
                return true;
        }

        return false;
    }

    void Update()
    {
        if (mWaitForHotspot)
        {
            return;
        }

        if (mChapter == 0)
        {
            if (uiControl.isIntroFinished())
            {
                mChapter = 1;
                animControl.enabled = true;
                uiControl.setCurrentChapter(1);
                uiControl.speakNextVoiceover();
            }
        }
        else if (mChapter == 1)
        {
            if (!animControl.isDetected())
            {
                AnimInterface.Command cmd = animControl.processHandTrigger();
                // During hand detection a Voiceover command speaks one line only; its count is
                // checked for being positive but nothing is queued.
                if (cmd.action == AnimInterface.Action.Voiceover)
                {
                    if (cmd.count > 0)
                    {
                        animControl.printStatus();

                        mWaitForAction = AnimInterface.Action.Voiceover;
                        mWaitForVoiceover = true;
                        uiControl.speakNextVoiceover();
                    }
                }
                else if (cmd.action == AnimInterface.Action.Timeline)
                {
                    Debug.Log("timeline expand animation");
                    animControl.printStatus();
                    mWaitForAction = AnimInterface.Action.Timeline;
                    // Jumps the voiceover sequence to index 3 and moves to chapter 2, where the
                    // proceed loop waits for the timeline.
                    uiControl.setVoiceoverIndex(3);
                    hotspot.setContentActive(true, 1);
                    mWaitForTimeline = true;
                    timeline.enabled = true;
                    timeline.startAnimation();
                    timeline.showDetail = true;
                    mChapter = 2;
                }
            }
        }
        else if (mChapter >= 2)
        {
            if (mWaitForTimeline)
            {
                // Polled each frame until the timeline reports its animation done.
                mWaitForTimeline = !timeline.isAnimationDone();
            }

            // Proceeds after a Next command, or when the awaited voiceover or timeline has
            // finished.
            bool doProceed = mShouldProceed;
            switch (mWaitForAction)
            {
                case AnimInterface.Action.Voiceover:
                    if (!mWaitForVoiceover)
                    {
                        doProceed = true;
                    }

                    break;

                case AnimInterface.Action.Timeline:
                    if (!mWaitForTimeline)
                    {
                        doProceed = true;
                    }

                    break;

                default:
                    break;
            }

            if (doProceed)
            {
                AnimInterface.Command cmd = animControl.proceed();
                switchAction(cmd);
            }

            // Checked every frame, whether or not proceed was called, so this block runs again on
            // each frame the animation reports a chapter switch.
            if (animControl.isSwitchingChapter())
            {
                Debug.Log("proceed to chapter 2");
                // The bridging count includes the line started below, so 3 gives mVoCount = 2. A
                // count of 0 gives -1, and nothing is spoken.
                mVoCount = animControl.getBridgingVO() - 1;
                hotspot.setContentActive(true, 1);
                uiControl.setCurrentChapter(2);

                if (mVoCount >= 0)
                {
                    mWaitForVoiceover = true;
                    mWaitForAction = AnimInterface.Action.Voiceover;
                    uiControl.speakNextVoiceover();
                }
            }
            else if (animControl.isDone())
            {
                Debug.Log("chapter " + mChapter + " finished");
                // -1 matches none of the chapter branches, so from now on Update only checks the
                // hotspot flag.
                mChapter = -1;
            }
        }
    }
}
