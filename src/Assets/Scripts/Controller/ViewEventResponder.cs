/*
 * Maps named timeline events to view changes: Init subscribes handlers that open or close overlays
 * and switch view locations on the ViewController, report analytics, and in some cases tell the
 * event's episode it has completed. Chapter-select pause and resume are split: OnPause opens the
 * chapter selection, the public Resume tears it down and restarts the timeline, and OnResume only
 * records analytics. Awake sets up the ViewController before any handler can use it.
 */
using System.Collections.Generic;
using UnityEngine;
using UView;

[RequireComponent(typeof(ViewController))]
public class ViewEventResponder : MonoBehaviour
{
    [SerializeField]
    private LabelFactory _labels;

    private ViewController _viewController;
    private Timeline _timeline;

    protected void Awake()
    {
        _viewController = GetComponent<ViewController>();
        _viewController.Setup();
    }

    /// <summary>
    /// Handlers only fire after this is called; ChapterChange and EnterNewChapter share one
    /// handler.
    /// </summary>
    public void Init()
    {
        EventManager.StartListening("ShowQuote", OnShowQuote);
        EventManager.StartListening("Pause", OnPause);
        EventManager.StartListening("Resume", OnResume);

        EventManager.StartListening("EnableTimelineUI", OnEnableTimeline);

        EventManager.StartListening("TriggerChapterOverview", OnTriggerChapterOverview);

        EventManager.StartListening("ChapterChange", OnChapterUpdate);
        EventManager.StartListening("EnterNewChapter", OnChapterUpdate);

        EventManager.StartListening("EnableFrontCamera", OnStarFace);

        EventManager.StartListening("WaitTillTargetDetected", OnTargetDetected);

        _labels.enabled = true;
    }

    /// <summary>
    /// Three cases on whether the interaction detail overlay is open: closed resumes the timeline;
    /// open with reset closes it and resumes; open without reset resumes in interaction mode and
    /// lets the detail view continue. Every case then leaves pause and returns to the main view.
    /// </summary>
    public void Resume( bool reset = true )
    {
        // The timeline is looked up lazily and cached for later calls.
        if ( _timeline == null )
        {
            _timeline = FindObjectOfType<Timeline>();
        }

        bool DetailIsOpen = _viewController.IsOverlayOpen<ViewInteraction>();
        if ( DetailIsOpen && reset)
        {
            _viewController.CloseOverlay<ViewInteraction>();
            _timeline.Resume( Timeline.PauseType.ChapterSelect );
        }
        else if ( !DetailIsOpen )
        {
            _timeline.Resume( Timeline.PauseType.ChapterSelect );
        }
        else if (DetailIsOpen)
        {
            _timeline.ResumeInteraction( Timeline.PauseType.ChapterSelect );
            ViewInteraction Detail = FindObjectOfType< ViewInteraction >();
            Detail.ResumeFromTimeline();
        }
 
        FindObjectOfType< ViewTimeline >().ExitPause();
        _viewController.CloseOverlay<ViewOverlay>();
        _viewController.ChangeLocation<ViewMain>();
    }

    private void OnPause(string param, TimeLineEventData e)
    {
        // The parameter is the integer value of a Timeline.PauseType; any type except
        // ChapterSelect is ignored.
        Timeline.PauseType pauseType = (	Timeline.PauseType )int.Parse( param );

        if ( pauseType != Timeline.PauseType.ChapterSelect ) return;

        // An open label overlay is closed and its black-and-white effect switched off at once
        // before the chapter selection opens.
        if ( _viewController.IsOverlayOpen<ViewLabel>() )
        {
            Blackwhite effect    = ( ActorPool.FindActor< Blackwhite >() as Blackwhite );
            effect.disableEffectImmediately();
            _viewController.CloseOverlay< ViewLabel >();
        }

        if ( _viewController.IsOverlayOpen<ViewInteraction>( ) )
        {
            ViewInteraction Detail = FindObjectOfType< ViewInteraction >();
            Detail.PauseForTimeline();
        }

        if (_timeline == null)
        {
            _timeline = FindObjectOfType<Timeline>();
        }

        // Analytics include the chapter at the playhead and are skipped when no Timeline exists.
        if (_timeline != null)
        {
            Singleton<AnalyticsController>.Instance.TrackEvent("pause", new Dictionary<string, object>()
            {
                { "chapter", _timeline.GetPlayheadChapterIndex() },
            });
        }

        ViewTimeline timelineView         = FindObjectOfType< ViewTimeline >();
        if ( timelineView != null )
        {
            timelineView.EnterPause();
        }

        _viewController.OpenOverlay<ViewOverlay>( null );
        _viewController.ChangeLocation<ViewChapterSelection>();
    }

    private void OnResume(string param, TimeLineEventData e)
    {
        // Only records analytics; the view teardown happens in Resume.
        Timeline.PauseType pauseType = (Timeline.PauseType)int.Parse( param );

        if (pauseType != Timeline.PauseType.ChapterSelect) return;

        if (_timeline == null)
        {
            _timeline = FindObjectOfType<Timeline>();
        }

        if (_timeline != null)
        {
            Singleton<AnalyticsController>.Instance.TrackEvent("resume", new Dictionary<string, object>()
            {
                { "chapter", _timeline.GetPlayheadChapterIndex() },
            });
        }
    }
  
    private void OnTargetDetected(string parameters, TimeLineEventData e)
    {
        // Opens the hand prompt only once, but reports every detection to analytics with the
        // parameters as the target.
        if ( !_viewController.IsOverlayOpen<ViewHandPrompt>() )
        { 
           _viewController.OpenOverlay<ViewHandPrompt>(parameters); 
        }
        Singleton<AnalyticsController>.Instance.TrackEvent("targetDetected", new Dictionary<string, object>()
        {
            {
                "target",
                parameters
            }
        });
    }

    private void OnEnableTimeline(string parameters, TimeLineEventData e)
    {
        if ( !_viewController.IsOverlayOpen<ViewTimeline>( ) )
        {
           _viewController.OpenOverlay< ViewTimeline >( true );  
        }
        
        // Signals the episode that this event is finished so the timeline can continue.
        e.parentEpisode.OnEventComplete(e.uid);
    }

    private void OnChapterUpdate( string parameters, TimeLineEventData e)
    {
        // Empty parameters are ignored; otherwise they must parse as an integer, and chapters
        // below 2 show no overview, e.g. "1" is skipped and "3" shows it.
        if (parameters.Length <= 0)
        {
            return;
        }

        int index = int.Parse( parameters );
        if ( index < 2 )
        {
            return;
        }
        OnTriggerChapterOverview( parameters, e );
    }

    private void OnShowQuote( string parameters, TimeLineEventData e )
    {
        _viewController.OpenOverlay<ViewEarthEnd>( e, null );
    }

    private void OnTriggerChapterOverview(string parameters, TimeLineEventData e)
    {
        if (string.IsNullOrEmpty(parameters) == false)
        {
            // The event name carries the index, e.g. "chapter3" for parameters "3".
            Singleton<AnalyticsController>.Instance.TrackEvent("chapter" + int.Parse(parameters), new Dictionary<string, object>()
            {
                {
                    "index",
                    int.Parse(parameters)
                }
            });
        }

        if (_viewController.IsOverlayOpen<ViewChapterTitle>() == false)
        {   
            // Empty parameters show the current chapter; otherwise the chapter at the parsed
            // index.
            Chapter chapter = string.IsNullOrEmpty(parameters) ? FindObjectOfType<Timeline>().GetCurrentChapter() : FindObjectOfType< Timeline >().GetChapter( int.Parse( parameters ));
            _viewController.OpenOverlay<ViewChapterTitle>(chapter);
        }

        // e is null when this is called without an event, and then no completion is signalled.
        if ( e != null ) e.parentEpisode.OnEventComplete( e.uid );
    }

    private void OnStarFace( string param , TimeLineEventData e)
    {
        _viewController.CloseOverlay<ViewTimeline>();
        _viewController.ChangeLocation<ViewStarFace>();
    }
}
