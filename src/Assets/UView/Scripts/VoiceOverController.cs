/*
 * Tracks the voiceover started by timeline events and picks the subtitle line for the current
 * language each frame from the timeline playhead. PlayVO and PlayVOAndWait record the voiceover
 * and the playhead as its start time, Update compares elapsed playhead time against each line's
 * window, and SetCurrentSubtitle raises EventSubtitleChanged only when the line changes. Audio
 * clips are looked up separately by id and language. The serialized types below hold the
 * per-language lines and clips.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class VoiceOverController : Singleton<VoiceOverController>
{
    public delegate void SubtitleEvent( SubtitleLine subtitle );
    public event SubtitleEvent EventSubtitleChanged;

    [SerializeField]
    private VoiceOver[] _voiceOvers;
    [SerializeField]
    private VoiceOverAudio[] _voiceOverAudio;

    [SerializeField]
    private string _documentID;
    [SerializeField]
    private string[] _sheetIDs;

    [SerializeField]
    private string _languageCode;

    private Dictionary<string, VoiceOver> _lookup;
    private Dictionary<string, VoiceOverAudio> _lookupAudio;

    public VoiceOver currentVoiceOver { get; private set; }
    public SubtitleLine currentSubtitle { get; private set; }

    private float _currentVOStartTime;

    private Timeline _timeline;

    protected void OnEnable( )
    {
        _lookupAudio = new Dictionary<string, VoiceOverAudio>();
        _lookup = new Dictionary<string, VoiceOver>();

        // Dictionary.Add throws on a repeated id, so ids in each array must be unique.
        for ( int i = 0, l = _voiceOvers.Length; i < l; i++ )
        {
            VoiceOver vo = _voiceOvers[ i ];
            _lookup.Add( vo.id, vo );
        }

        for ( int i = 0, l = _voiceOverAudio.Length; i < l; i++ )
        {
            VoiceOverAudio vo = _voiceOverAudio[ i ];
            _lookupAudio.Add( vo.id, vo );
        }

        EventManager.StartListening( "PlayVO", HandlePlayVO );
        EventManager.StartListening( "StopVO", HandleStopVO );

        // Both events share one handler, so PlayVOAndWait does nothing beyond PlayVO here.
        EventManager.StartListening( "PlayVOAndWait", HandlePlayVO );
    }

    protected void Start()
    {
        _timeline = FindObjectOfType< Timeline >();
    }

    protected void OnDisable( )
    {
        EventManager.StopListening( "PlayVO", HandlePlayVO );
        EventManager.StopListening( "StopVO", HandleStopVO );

        EventManager.StopListening( "PlayVOAndWait", HandlePlayVO );
    }

    // Handles the updatingof the 'currentSubtitle'
    protected void Update()
    {
        if ( _timeline == null )
        {
            return;
        }

        // Elapsed time since the voiceover started; e.g. started at playhead 10 s and now at 12.5
        // s gives 2.5, matching a line timed 2 to 3.
        float localPlayTime = _timeline.GetPlayheadTime() - _currentVOStartTime;
        if ( currentVoiceOver != null )
        {
            SubtitleLine[] lines = currentVoiceOver.GetLinesForLanguage( Localisation.LocalisationController.instance.currentLanguage );
            for ( int i = 0, l = lines.Length; i < l; i++ )
            {
                SubtitleLine line = lines[ i ];
                // timeIn is inclusive and timeOut exclusive; the first matching line wins.
                if ( localPlayTime >= line.timeIn && localPlayTime < line.timeOut )
                {
                    SetCurrentSubtitle( line );
                    return;
                }
            }

            // Couldn't find a line.
            SetCurrentSubtitle( null );
        }
        else if ( currentSubtitle != null )
        {
            // No current VO so the only the subtitle is still showing, it should be cleared if past the last line.
            if ( localPlayTime > currentSubtitle.timeOut )
            {
                SetCurrentSubtitle( null );
            }
        }
    }
    
    /// <summary>
    /// Returns the clip of the first group whose language equals the current language, or null when
    /// the id or language is absent.
    /// </summary>
    public AssetReference GetAudioForID( string id )
    {
        if ( _lookupAudio.ContainsKey( id ) )
        {
            VoiceOverAudio audio = _lookupAudio[ id ];
            string lang = Localisation.LocalisationController.instance.currentLanguage;

            for ( int i = 0, j = audio.groups.Length; i < j; i++ )
            {
                VoiceOverAudioGroup group = audio.groups[ i ];
                if ( group.language == lang)
                {
                    return group.audioClip;
                }
            }
        }
        return null;
    }

    public VoiceOver GetVoiceOverForID( string id )
    {
        return _lookup.ContainsKey( id ) ? _lookup[ id ] : null;
    }

    /// <summary>
    /// An unknown id leaves currentVoiceOver null, which stops subtitle matching; otherwise the
    /// first line shows at once, before its timeIn is checked.
    /// </summary>
    private void HandlePlayVO( string parameters, TimeLineEventData e )
    {
        _currentVOStartTime = _timeline.GetPlayheadTime();
        currentVoiceOver = GetVoiceOverForID( parameters );

        if ( currentVoiceOver != null )
        {
            SubtitleLine[] lines = currentVoiceOver.GetLinesForLanguage( Localisation.LocalisationController.instance.currentLanguage );
            if ( lines.Length > 0 )
            {
                SetCurrentSubtitle( lines[ 0 ] );
            }
        }
    }

    private void HandleStopVO( string parameters, TimeLineEventData e )
    {
        // The subtitle on screen stays until Update finds the playhead past its timeOut.
        currentVoiceOver = null;
    }

    private void SetCurrentSubtitle( SubtitleLine subtitle )
    {
        // Compares by reference, so listeners hear only real changes, including the change to
        // null.
        if ( subtitle == currentSubtitle ) 
        {
            return;
        }

        currentSubtitle = subtitle;

        if ( EventSubtitleChanged != null )
        {
            EventSubtitleChanged( currentSubtitle );
        }
    }
}

[Serializable]
public class VoiceOverAudio
{
    public string id;
    public VoiceOverAudioGroup[] groups;
}

[Serializable]
public class VoiceOverAudioGroup
{
    public string language;
    [AssetReference(typeof(AudioClip))]
    public AssetReference audioClip;
}

[Serializable]
public class VoiceOver
{
    public string id;
    public SubitileGroup[] groups;
    /// <summary>
    /// Returns the lines of the first group with a matching language, or an empty array so callers
    /// can loop without null checks.
    /// </summary>
    public SubtitleLine[] GetLinesForLanguage( string languageCode )
    {
        for( int j = 0, c = groups.Length; j < c; j++ )
        {
            if ( groups[ j ].language == languageCode )
            {
                return groups[ j ].lines;
            }
        }
        return new SubtitleLine[ 0 ];
    }
}

[Serializable]
public class SubitileGroup
{
    public string language;
    public SubtitleLine[] lines;
}

[Serializable]
public class SubtitleLine
{
    public float timeIn;
    public float timeOut; 
    public string text; 

    public SubtitleLine(){}
    public SubtitleLine( float timeIn, float timeOut, string text)
    {
        this.timeIn     = timeIn;
        this.timeOut    = timeOut;
        this.text       = text;
    }

    public override string ToString( )
    {
        return text;
    }
}
