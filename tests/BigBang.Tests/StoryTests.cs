using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class StoryTests
{
    /// <summary>
    /// EndsWith ignores whatever prefix a log line carries; every matching line counts.
    /// </summary>
    static int Count(AppDriver app, string line) => app.Log.Count(l => l.EndsWith(line));

    // Job 7: a returning user replays chapter 2 from the chapter selection; its clean start and episodes
    // run from the real data, a Wait holds while the timeline is paused and goes on where it stood.
    [Fact]
    public void ChapterPlaysFromItsCleanStartAndAPauseHoldsItsWait()
    {
        // The appended "keyLastChapter" entry must start with a comma to extend the returning
        // user's preference string.
        using var app = new AppDriver().WithPrefs(AppDriver.ReturningUser + ",\"keyLastChapter\":1");
        // Eight seconds take boot past the logo; Continue and then Replay start chapter index 1
        // over from its clean start.
        app.Start().Wait(8).Do("click _buttonContinue").Wait(2).Do("click _buttonReplay").Wait(3);

        var timeline = UnityEngine.Object.FindObjectOfType<Timeline>();
        Assert.Same(timeline.GetPlayheadChapter(1), timeline.GetCurrentChapter());
        // The clean start and the first episode each run exactly once.
        Assert.Equal(1, Count(app, "Event: StartAfterAtom completed."));
        Assert.Equal(1, Count(app, "Event: DisableElementaryParticle completed."));
        Assert.Equal(1, Count(app, "Triggering event: EnableCord"));

        // A Timeline pause is held for 10 s; resuming the Interaction kind does not lift it, so
        // the story stays paused and the Wait does not finish.
        timeline.Pause(Timeline.PauseType.Timeline);
        app.Wait(10);
        timeline.Resume(Timeline.PauseType.Interaction);
        app.Wait(1);
        Assert.True(timeline.IsPaused());
        Assert.Equal(0, Count(app, "Triggering event: FadeoutAtoms"));

        // FadeoutAtoms has not fired 3.5 s after the resume but has by 4.5 s: the Wait goes on
        // from where it stood and does not count the paused time.
        timeline.Resume(Timeline.PauseType.Timeline);
        app.Wait(3.5f);
        Assert.Equal(0, Count(app, "Triggering event: FadeoutAtoms"));
        app.Wait(1);
        Assert.Equal(1, Count(app, "Triggering event: FadeoutAtoms"));
        Assert.Empty(app.Errors);
    }

    // An episode that ends while the story is paused leads on only once it resumes; a chapter
    // selection resume lifts a pause of any kind.
    [Fact]
    public void EpisodeEndingDuringAPauseGoesOnAtTheResume()
    {
        using var app = new AppDriver();
        var timeline = AppDriver.Timeline(0, ("One", AppDriver.Chapter(AppDriver.Event("Hold"), AppDriver.Event("Mark"))));
        TimeLineEventData held = null;
        var marks = new List<string>();
        EventManager.StartListening("Hold", (p, e) => held = e);
        // A listener has to complete its event through the parent episode, or the episode stays on
        // that event.
        EventManager.StartListening("Mark", (p, e) => { marks.Add("mark"); e.parentEpisode.OnEventComplete(e.uid); });

        timeline.StartOnboarding(false);
        // Hold is completed while an Interaction pause is active, so the following Mark must not
        // run yet.
        timeline.Pause(Timeline.PauseType.Interaction);
        held.parentEpisode.OnEventComplete(held.uid);
        app.Wait(0.5f);
        Assert.Empty(marks);

        // A ChapterSelect resume lifts the Interaction pause, and Mark runs at once, without
        // waiting another frame.
        timeline.Resume(Timeline.PauseType.ChapterSelect);
        Assert.False(timeline.IsPaused());
        Assert.Equal(new[] { "mark" }, marks);
    }

    // While only an interaction holds the story the playhead goes on (the voice-over plays on); the user's
    // pause inside the interaction holds it, and going back to the interaction lets it go on.
    [Fact]
    public void ThePlayheadGoesOnDuringAnInteractionButNotDuringTheUsersPause()
    {
        using var app = new AppDriver();
        var timeline = AppDriver.Timeline(0, ("Held", AppDriver.Chapter(AppDriver.Event("Hold"))));
        // This listener never completes Hold, so the episode stays on it for the whole test.
        EventManager.StartListening("Hold", (p, e) => { });

        timeline.StartOnboarding(false);
        timeline.Pause(Timeline.PauseType.Interaction);
        app.Wait(1);
        float time = timeline.GetPlayheadTime();
        // The ±0.1 s range leaves room for frame steps around the one second waited.
        Assert.InRange(time, 0.9f, 1.1f);
        // The user's pause inside the interaction stops the playhead exactly; ResumeInteraction
        // with the Timeline kind lets it run again.
        timeline.PauseInteraction();
        app.Wait(1);
        Assert.Equal(time, timeline.GetPlayheadTime());
        timeline.ResumeInteraction(Timeline.PauseType.Timeline);
        app.Wait(1);
        Assert.InRange(timeline.GetPlayheadTime(), time + 0.9f, time + 1.1f);
    }
}
