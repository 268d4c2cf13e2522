using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TimelineTests
{
    [Fact]
    public void ChapterPlaysItsEpisodesInOrderWaitsAndLeadsToTheNextChapter()
    {
        using var app = new AppDriver();
        Resources.Register("TestChapters/One", AppDriver.Chapter(AppDriver.Event("Mark", "a"), AppDriver.Event("Wait", "1"), AppDriver.Event("Mark", "b")));
        Resources.Register("TestChapters/Two", AppDriver.Chapter(AppDriver.Event("Mark", "c")));
        var go = new GameObject("Timeline");
        go.SetActive(false);
        var timeline = go.AddComponent<Timeline>();
        Scenes.Set(timeline, ("_chapterFolder", "TestChapters"), ("_chapterNames", new[] { "One", "Two" }), ("_firstPlayheadChapter", 0), ("_starFaceChapterName", "One"));
        go.SetActive(true);
        var marks = new List<string>();
        EventManager.StartListening("Mark", (parameter, e) => { marks.Add(parameter); e.parentEpisode.OnEventComplete(e.uid); });

        timeline.StartOnboarding(false);
        app.Wait(0.9f);
        Assert.Equal(new[] { "a" }, marks);
        Assert.Equal(0, timeline.GetPlayheadChapterIndex());

        app.Wait(0.3f);
        Assert.Equal(new[] { "a", "b", "c" }, marks);
        Assert.Equal(1, timeline.GetPlayheadChapterIndex());
    }
}
