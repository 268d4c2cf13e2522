using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Authoring data read by Chapter(ChapterSO). chapterTitle becomes the chapter index and
/// chapterTitle2 the title.
/// </summary>
[CreateAssetMenu(fileName = "Data", menuName = "New Chapter", order = 1)]
public class ChapterSO : ScriptableObject 
{
    /// <summary>
    /// List of sound effects used in current chapter
    /// </summary>
    public SoundEffect[] soundEffects;

    /// <summary>
    /// Episode list
    /// </summary>
    public EpisodeDict[] episodes;

    /// <summary>
    /// Clean start episode
    /// </summary>
    public EpisodeDict cleanStartEpisode;


    public ChapterTime time;



    public InfoCardList infoCardList;

    public string chapterTitle;

    public string chapterTitle2;

    public string chapterCTA;

    public string chapterDescription;

    public string chapterTranscript;

    /// <summary>
    /// Default of 30 matches the spacing a Chapter built with the parameterless constructor keeps.
    /// </summary>
    public float markerDistance = 30.0f;

}
