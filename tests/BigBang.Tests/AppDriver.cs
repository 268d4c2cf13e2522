// Runs the app as the host joins it: a fresh preferences folder, the host's scenes, frames, clicks and the screen.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests run one at a time (see the assembly attribute) because the app, Time and Input are static
/// and shared.
/// </summary>
public sealed class AppDriver : IDisposable
{
    // The PlayerPrefs members of a user who has done the onboarding and the hand detection.
    public const string ReturningUser = "\"keyCompletedOnboarding\":1,\"keyCompletedHandDetection\":1";

    public readonly string Prefs;
    public readonly List<string> Log = new List<string>();

    public AppDriver(string prefs = null)
    {
        // A given folder is reused as it is. Otherwise a new unique temp path is used, which is
        // not created until WithPrefs.
        Prefs = prefs ?? Path.Combine(Path.GetTempPath(), "bigbang-test-" + Guid.NewGuid().ToString("N"));
        // Recording starts here, so Log also holds the boot messages. Dispose unsubscribes.
        Application.logMessageReceived += Record;
    }

    // Before the start: the preferences folder with a PlayerPrefs file that holds these JSON members.
    public AppDriver WithPrefs(string members)
    {
        Directory.CreateDirectory(Prefs);
        File.WriteAllText(Path.Combine(Prefs, "PlayerPrefs.json"), "{" + members + "}");
        return this;
    }

    // A chapter's data from the JSON of its episodes (see Event), with no sound effects, an empty clean start and no time sections.
    public static ChapterSO Chapter(params string[] episodes)
    {
        var data = ScriptableObject.CreateInstance<ChapterSO>();
        // With no episodes given this is "episodes":[].
        JsonUtility.FromJsonOverwrite("{\"soundEffects\":[],\"cleanStartEpisode\":{\"events\":[]},\"time\":{\"_animationDuration\":10,\"_sections\":[]},\"episodes\":[" + string.Join(",", episodes) + "]}", data);
        return data;
    }

    // The JSON of an episode with this one event.
    public static string Event(string name, string parameter = "") => "{\"events\":[{\"mEvent\":\"" + name + "\",\"mParamater\":\"" + parameter + "\"}]}";

    // A timeline that plays these chapters (registered under TestChapters), the playhead on the given one, awake.
    public static Timeline Timeline(int firstPlayheadChapter, params (string name, ChapterSO data)[] chapters)
    {
        // The chapters are registered before the timeline exists so they can be found once it
        // wakes.
        foreach (var c in chapters) Resources.Register("TestChapters/" + c.name, c.data);
        var go = new GameObject("Timeline");
        // The object is kept inactive while the fields are set, so the timeline's Awake, which
        // Unity defers on an inactive object, sees them.
        go.SetActive(false);
        var timeline = go.AddComponent<Timeline>();
        // The first chapter given is also the star-face chapter, so at least one chapter is
        // required.
        Scenes.Set(timeline, ("_chapterFolder", "TestChapters"), ("_chapterNames", Array.ConvertAll(chapters, c => c.name)), ("_firstPlayheadChapter", firstPlayheadChapter), ("_starFaceChapterName", chapters[0].name));
        go.SetActive(true);
        return timeline;
    }

    void Record(string message, string stackTrace, LogType type) => Log.Add(type + ": " + message);

    // Starts the app from its boot scene, as the host does.
    public AppDriver Start(params string[] denied)
    {
        App.Start(Prefs, denied);
        return this;
    }

    public AppDriver Wait(float seconds)
    {
        App.Wait(seconds);
        return this;
    }

    public AppDriver Do(string command)
    {
        App.Command(command, TextWriter.Null);
        return this;
    }

    public string Screen => App.Screen();

    /// <summary>
    /// Record prefixes each line with its LogType, so this counts only Error and Exception, not
    /// Assert or Warning.
    /// </summary>
    public IEnumerable<string> Errors => Log.FindAll(l => l.StartsWith("Error") || l.StartsWith("Exception"));

    public void Dispose()
    {
        Application.logMessageReceived -= Record;
        Player.Reset();
        Localisation.LocalisationController.instance.currentLanguage = "en";
        // the app's process ends: its static flags and event handlers start blank on the next start
        foreach (Type t in typeof(Timeline).Assembly.GetTypes())
            if (!t.ContainsGenericParameters)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    if (!f.IsInitOnly && !f.IsLiteral && (f.FieldType.IsPrimitive || typeof(Delegate).IsAssignableFrom(f.FieldType)))
                        f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
    }
}
