/*
 * Base class for the chapter animation controllers that LogicController polls every frame through
 * these virtual methods. By default an animation is never detected, done or switching chapter, and
 * its commands carry Action.None with count 0, which LogicController does not act on.
 */
using UnityEngine;

public class AnimInterface : MonoBehaviour
{
    public enum Action
    {
        None,
        Next,
        Voiceover,
        Hotspot,
        Timeline
    }

    public enum State
    {
        None,
        Undetected,
        HandDetected,
        FistDetected,
        TimelineExpand,
        Speck,
        WaitForVO,
        Triggered,
        HoldLoop,
        Desolve,
        Expanded,
        Quark,
        Proton,
        Nuclei,
        Fadeout,
        Fuse,
        Done
    }

    public struct Command
    {
        public Action action;
        public int count;

        /// <summary>
        /// The parameter is not used. Both this constructor and new Command() give Action.None with
        /// count 0.
        /// </summary>
        public Command(int placeholder = 0)
        {
            action = Action.None;
            count = 0;
        }

        public Command(Action act, int cnt)
        {
            action = act;
            count = cnt;
        }
    }

    protected bool mPaused;
    protected float mPauseTime;

    public virtual void pause()
    {
    }

    public virtual void resume()
    {
    }

    public virtual void reset()
    {
    }

    public virtual void printStatus()
    {
        // do nothing
    }

    public virtual bool isSwitchingChapter()
    {
        return false;
    }

    /// <summary>
    /// LogicController speaks the first bridging voiceover at once and queues the rest, so 3 leaves
    /// 2 to be played from its voiceover callback.
    /// </summary>
    public virtual int getBridgingVO()
    {
        return 3;
    }

    public virtual State getState()
    {
        return State.None;
    }

    public virtual bool isDetected()
    {
        return false;
    }

    public virtual bool isDone()
    {
        return false;
    }

    public virtual Command processHandTrigger()
    {
        return new Command();
    }

    public virtual Command proceed()
    {
        return new Command();
    }
}
