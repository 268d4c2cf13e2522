using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

public class TimelineTests
{
    [Fact]
    public void ChapterPlaysItsEpisodesInOrderWaitsAndLeadsToTheNextChapter()
    {
        using var app = new AppDriver();
        var timeline = AppDriver.Timeline(0, ("One", AppDriver.Chapter(AppDriver.Event("Mark", "a"), AppDriver.Event("Wait", "1"), AppDriver.Event("Mark", "b"))),
            ("Two", AppDriver.Chapter(AppDriver.Event("Mark", "c"))));
        var marks = new List<string>();
        EventManager.StartListening("Mark", (parameter, e) => { marks.Add(parameter); e.parentEpisode.OnEventComplete(e.uid); });

        timeline.StartOnboarding(false);
        // At 0.9 s the one-second Wait is still holding; by 1.2 s "b" has run and the second
        // chapter's "c" after it.
        app.Wait(0.9f);
        Assert.Equal(new[] { "a" }, marks);
        Assert.Equal(0, timeline.GetPlayheadChapterIndex());

        app.Wait(0.3f);
        Assert.Equal(new[] { "a", "b", "c" }, marks);
        Assert.Equal(1, timeline.GetPlayheadChapterIndex());
    }

    // A jump made earlier in a frame than the timeline's own update starts clean in the next frame, once the
    // actors it cleared are gone; once the last chapter has ended the playhead stands still.
    [Fact]
    public void AJumpStartsCleanInTheNextFrameAndThePlayheadStopsAfterTheLastChapter()
    {
        using var app = new AppDriver();
        var frames = new List<int>();
        EventManager.StartListening("Mark", (parameter, e) => { frames.Add(Time.frameCount); e.parentEpisode.OnEventComplete(e.uid); });
        var last = AppDriver.Chapter(AppDriver.Event("Mark"));
        // The last chapter's clean start also marks, so its frame is recorded too.
        last.cleanStartEpisode.events = new[] { new StringDict { mEvent = "Mark", mParamater = "" } };
        var timeline = AppDriver.Timeline(1, ("Jump", AppDriver.Chapter(AppDriver.Event("Wait", "0.2"), AppDriver.Event("Jump"))), ("Last", last));
        // Jump never completes its event; it calls Restart from inside the listener.
        EventManager.StartListening("Jump", (parameter, e) => { frames.Add(Time.frameCount); timeline.Restart(); });

        timeline.StartOnboarding(false);
        app.Wait(0.5f);
        // Three frames are recorded: the jump, the last chapter's clean start and its episode; the
        // clean start comes in a later frame than the jump.
        Assert.Equal(3, frames.Count);
        Assert.True(frames[1] > frames[0]);
        // After the last chapter has ended, the playhead time stays the same for a further second.
        float time = timeline.GetPlayheadTime();
        app.Wait(1);
        Assert.Equal(time, timeline.GetPlayheadTime());
    }

    // On a phone whose numbers take a decimal comma a Wait of 0.5 s still waits half a second, and an event
    // whose listeners have all left counts as unheard, so its episode goes on.
    [Fact]
    public void ADecimalWaitOnACommaLocaleAndAnEventNobodyListensToAnyMoreLeadOn()
    {
        using var app = new AppDriver();
        var timeline = AppDriver.Timeline(0, ("Comma", AppDriver.Chapter(AppDriver.Event("Wait", "0.5"), AppDriver.Event("Left"), AppDriver.Event("Mark", "a"))));
        var marks = new List<string>();
        EventManager.StartListening("Mark", (parameter, e) => { marks.Add(parameter); e.parentEpisode.OnEventComplete(e.uid); });
        UnityEngine.Events.UnityAction<string, TimeLineEventData> left = (parameter, e) => e.parentEpisode.OnEventComplete(e.uid);
        EventManager.StartListening("Left", left);
        // Left is heard once and dropped again, so it has no listeners by the time the story
        // reaches it.
        EventManager.StopListening("Left", left);
        var culture = CultureInfo.CurrentCulture;
        // Dot is the group separator here, so a current-culture parse would read "0.5" as 5, and
        // Mark would not run within 0.7 s.
        CultureInfo.CurrentCulture = new CultureInfo("") { NumberFormat = { NumberDecimalSeparator = ",", NumberGroupSeparator = "." } };
        try
        {
            timeline.StartOnboarding(false);
            app.Wait(0.7f);
        }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Equal(new[] { "a" }, marks);
    }
}
