using System;

/// <summary>
/// A sound used by a chapter: its name in the chapter events and its file in the "audio" bundle.
/// </summary>
[Serializable]
public class SoundEffect
{
    public string Name;
    public string FileLocation;
}

/// <summary>
/// One episode: events triggered together, the episode ends when all of them complete.
/// </summary>
[Serializable]
public class EpisodeDict
{
    public StringDict[] events;
}

/// <summary>
/// One timeline event: its name and its parameter string.
/// </summary>
[Serializable]
public class StringDict
{
    public string mEvent;
    public string mParamater;
}

[Serializable]
public class InfoCardList
{
    public InfoCard[] cards;
}

/// <summary>
/// A question card of a chapter (localisation keys).
/// </summary>
[Serializable]
public class InfoCard
{
    public string Title;
    public string BodyText;
    public string ButtonText;
}
