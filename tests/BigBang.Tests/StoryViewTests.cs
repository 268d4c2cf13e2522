// Jobs 8-11: the timeline HUD, chapter title cards, chapter selection and discover, from a returning user's start.
using System;
using System.Linq;
using System.Threading.Tasks;
using Localisation;
using UnityEngine;
using UView;
using Xunit;

public class StoryViewTests
{
    /// <summary>
    /// Each helper looks the object up again on every use. Location is null while no view is
    /// current, so a type assertion against it fails instead of throwing.
    /// </summary>
    static ViewController Views => UnityEngine.Object.FindObjectOfType<ViewController>();
    static Type Location => Views.currentLocation?.GetType();
    static Timeline Story => UnityEngine.Object.FindObjectOfType<Timeline>();
    static string Text(string key) => LocalisationController.instance.GetString(key);
    /// <summary>
    /// Finds the screen dump line for a named field, which is indented by two spaces. First throws
    /// if the field is missing, so a missing label fails the test at this call rather than at a
    /// later Contains.
    /// </summary>
    static string Line(AppDriver app, string name) => app.Screen.Split('\n').First(l => l.StartsWith("  " + name + ":"));

    // A returning user (onboarding and hand detection done) at the chapter selection, reached from the welcome back.
    static AppDriver AtChapterSelection(string prefs = "")
    {
        // The prefs text is appended straight onto the returning-user prefs. Callers add entries
        // beginning with a comma, as StoryTests does with keyLastChapter; the default empty string
        // leaves the returning-user prefs as they are.
        var app = new AppDriver().WithPrefs(AppDriver.ReturningUser + prefs).Start().Wait(1);
        Assert.Equal(typeof(ViewWelcomeBack), Location);
        app.Do("click _buttonContinue").Wait(1);
        Assert.Equal(typeof(ViewChapterSelection), Location);
        // The driver is returned undisposed, so each caller owns it and wraps it in using.
        return app;
    }

    [Fact]
    public void HudShowsTheTimeMovingOnWithItsUnitAndTheChapterBarAndPausesAndOpensTheChapters()
    {
        using var app = AtChapterSelection();
        app.Do("click _buttonReplay").Wait(2);
        Assert.Equal(typeof(ViewMain), Location);
        Assert.Contains("chapter bar: Chapter1_Area", app.Screen);
        string time = Line(app, "_textTime"), unit = Line(app, "_textUnit");
        // The HUD is checked against the same time data the timeline reports. The value goes into
        // the time field, and GetUnitString of the raw value and unit goes into the unit field.
        Assert.Contains(Story.GetPlayheadTimeData().value, time);
        Assert.Contains(TimeBlendOutput.GetUnitString(Story.GetPlayheadTimeData().rawValue, Story.GetPlayheadTimeData().unit), unit);
        // Three seconds of play must change the time text, which shows the playhead is moving.
        app.Wait(3);
        Assert.NotEqual(time, Line(app, "_textTime"));

        // The pause button toggles: this first click pauses, and the second click below resumes.
        app.Do("click _buttonPause");
        Assert.True(Story.IsPaused());
        time = Line(app, "_textTime");
        app.Wait(2);
        Assert.Equal(time, Line(app, "_textTime"));
        app.Do("click _buttonPause").Wait(3);
        Assert.False(Story.IsPaused());
        Assert.NotEqual(time, Line(app, "_textTime"));

        // Opening the chapters from the HUD leaves the story paused with the ChapterSelect pause
        // type, not the Timeline type.
        app.Do("click _buttonChapters").Wait(1);
        Assert.Equal(typeof(ViewChapterSelection), Location);
        Assert.Equal(Timeline.PauseType.ChapterSelect, Story.GetPauseType());
    }

    // A time section ending in a smaller unit than it starts in, or a microsecond one from zero, blends without hanging.
    [Fact]
    public async Task TimeSectionsOfAnyUnitsBlendWithoutHanging()
    {
        // Builds a ChapterTime from JSON with a 10-second animation and one section. Its curve
        // runs from (0,0) to (1,1) with unit tangents, which makes a straight line, so
        // Evaluate(0.5) reads the section partway along that line.
        static ChapterTime Section(float start, int startUnit, float end, int endUnit) => (ChapterTime)JsonUtility.FromJson(
            $"{{\"_animationDuration\":10,\"_sections\":[{{\"timelineStart\":{{\"value\":{start},\"unit\":{startUnit}}},\"timelineEnd\":{{\"value\":{end},\"unit\":{endUnit}}}," +
            "\"curve\":{\"keys\":[{\"time\":0,\"value\":0,\"inTangent\":1,\"outTangent\":1},{\"time\":1,\"value\":1,\"inTangent\":1,\"outTangent\":1}]}}]}", typeof(ChapterTime));
        // Evaluation runs on a worker task. A hang inside Evaluate then leaves the 5-second delay
        // to win WhenAny, and Assert.Same fails instead of the test blocking forever.
        var blend = Task.Run(() => new[] { Section(10, 3, 300, 2).Evaluate(0.5f), Section(2, 2, 0.5f, 1).Evaluate(0.5f), Section(0, 1, 1, 1).Evaluate(0.5f) });
        Assert.Same(blend, await Task.WhenAny(blend, Task.Delay(5000)));
        TimeBlendOutput[] time = await blend;
        Assert.Equal((7f, TimerUtil.TimeUnit.Minute), (time[0].rawValue, time[0].unit));
        Assert.Equal((1f, TimerUtil.TimeUnit.Second), (time[1].rawValue, time[1].unit));
        // The third section runs from 0 to 1 in the same unit. Its raw value is 0.5 while its
        // display value is the string "0".
        Assert.Equal((0.5f, "0"), (time[2].rawValue, time[2].value));
    }

    [Fact]
    public void TheSwipeUpPromptShowsUntilTheChapterSelectionHasBeenSeen()
    {
        string prompt = Text("TimelinePrompt");
        // Raises the prompt event directly: a paused fresh Chapter owns a one-event episode
        // carrying ShowTimelinePrompt with an empty parameter, and Trigger fires it.
        Action show = () => { var c = new Chapter(); c.Pause(); new Episode(new[] { new StringDict { mEvent = "ShowTimelinePrompt", mParamater = "" } }, c).Trigger(); };
        string folder;
        using (var app = new AppDriver().WithPrefs(AppDriver.ReturningUser))
        {
            // The prefs folder is kept so a second driver can start over what the first one saved.
            folder = app.Prefs;
            app.Start().Wait(1);
            Assert.DoesNotContain(prompt, app.Screen);
            show();
            Assert.Contains(prompt, app.Screen);
            // Visiting the chapter selection and replaying marks it as seen, so raising the prompt
            // afterwards shows nothing.
            app.Do("click _buttonContinue").Wait(1).Do("click _buttonReplay").Wait(1);
            show();
            Assert.DoesNotContain(prompt, app.Screen);
        }
        // A new driver over the same folder still suppresses the prompt, so the seen flag outlasts
        // the first driver.
        using (var again = new AppDriver(folder).Start().Wait(1))
        {
            show();
            Assert.DoesNotContain(prompt, again.Screen);
        }
    }

    [Fact]
    public void SwipingUpTheHudFarEnoughOpensTheChapters()
    {
        using var app = AtChapterSelection();
        // A 20-unit upward drag is too short and leaves the main view open. The 200-unit drag
        // below opens the chapters.
        app.Do("click _buttonReplay").Wait(2).Do("drag ViewTimeline 0 20").Wait(1);
        Assert.Equal(typeof(ViewMain), Location);
        app.Do("drag ViewTimeline 0 200").Wait(1);
        Assert.Equal(typeof(ViewChapterSelection), Location);
    }

    [Fact]
    public void EnteringAChapterShowsItsTitleCardWhichClosesByItself()
    {
        using var app = AtChapterSelection();
        // Next moves the selection to the second entry, and Play starts it, so the current chapter
        // is the one at index 1.
        app.Do("click _buttonNext").Wait(1).Do("click _buttonPlay").Wait(1);
        Chapter chapter = Story.GetCurrentChapter();
        Assert.Same(Story.GetPlayheadChapter(1), chapter);
        Assert.True(Views.IsOverlayOpen<ViewChapterTitle>());
        string screen = app.Screen;
        Assert.Contains("_chapterIndex: " + Text(chapter.GetIndex()), screen);
        Assert.Contains("_chapterTitle: " + Text(chapter.GetTitle()), screen);
        Assert.Contains("_chapterDescription: " + Text(chapter.GetDescription()), screen);
        // With no input for five seconds, the title card closes by itself.
        app.Wait(5);
        Assert.False(Views.IsOverlayOpen<ViewChapterTitle>());
    }

    [Fact]
    public void APauseClosesTheTitleCardAtOnce()
    {
        using var app = AtChapterSelection();
        app.Do("click _buttonNext").Wait(1).Do("click _buttonPlay").Wait(1);
        Assert.True(Views.IsOverlayOpen<ViewChapterTitle>());
        // Only 0.1 s passes after opening the chapters, so the card must close on the pause
        // itself, not on its own timer.
        app.Do("click _buttonChapters").Wait(0.1f);
        Assert.False(Views.IsOverlayOpen<ViewChapterTitle>());
    }

    [Fact]
    public void ChapterSelectionBrowsesByButtonsAndDragPlaysReplaysResumesAndOpensMenu()
    {
        using var app = AtChapterSelection();
        string Title(int i) => "_chapterTitle: " + Text(Story.GetPlayheadChapter(i).GetTitle());
        Assert.Contains(Title(0), app.Screen);
        // Before anything has played, the selection offers neither Play nor Close, only Replay.
        Assert.DoesNotContain("button _buttonPlay", app.Screen);
        Assert.DoesNotContain("button _buttonClose", app.Screen);
        app.Do("click _buttonNext").Wait(1);
        Assert.Contains(Title(1), app.Screen);
        Assert.DoesNotContain(Title(0), app.Screen);
        app.Do("click _buttonPrev").Wait(1);
        Assert.Contains(Title(0), app.Screen);
        // Dragging the hit area 400 left steps to the next entry, and dragging 400 right steps
        // back.
        app.Do("drag _dragHitArea -400 0").Wait(1);
        Assert.Contains(Title(1), app.Screen);
        app.Do("drag _dragHitArea 400 0").Wait(1);
        Assert.Contains(Title(0), app.Screen);

        app.Do("click _buttonReplay").Wait(2);
        Assert.Equal(typeof(ViewMain), Location);
        Assert.True(Story.GetPlayheadStarted() && !Story.IsPaused());
        Assert.Same(Story.GetPlayheadChapter(0), Story.GetCurrentChapter());

        Chapter running = Story.GetCurrentChapter();
        // Play and Close both resume the same Chapter instance, and the playhead moves on from
        // where it was paused.
        foreach (string resume in new[] { "_buttonPlay", "_buttonClose" })
        {
            app.Do("click _buttonChapters").Wait(1);
            float time = Story.GetPlayheadTime();
            app.Do("click " + resume).Wait(1);
            Assert.Equal(typeof(ViewMain), Location);
            Assert.Same(running, Story.GetCurrentChapter());
            Assert.True(Story.GetPlayheadTime() > time);
        }
        app.Do("click _buttonChapters").Wait(1).Do("click _buttonReplay").Wait(1);
        // Replay gives a new Chapter instance, and the playhead starts again near its beginning:
        // under 1.5 s after a 1-second wait.
        Assert.NotSame(running, Story.GetCurrentChapter());
        Assert.True(Story.GetPlayheadTime() < 1.5f);

        app.Do("click _buttonChapters").Wait(1).Do("click _buttonNext").Wait(1).Do("click _buttonPlay").Wait(1);
        Assert.Equal(1, Story.GetPlayheadChapterIndex());
        // Playing the second entry puts the playhead within 1.5 s of that chapter's start time.
        Assert.True(Story.GetPlayheadTime() < Story.GetPlayheadChapterStartTime(1) + 1.5f);

        app.Do("click _buttonChapters").Wait(1).Do("click _buttonMenu").Wait(1);
        Assert.Equal(typeof(ViewMenu), Location);
    }

    [Fact]
    public void TheLastEntryIsTheStarSelfieWithNoPlayButtons()
    {
        using var app = AtChapterSelection();
        // Six Next clicks from the first entry reach the last one, whose title comes from the
        // StarFace asset's chapterTitle2.
        for (int i = 0; i < 6; i++) app.Do("click _buttonNext").Wait(0.5f);
        string screen = app.Screen;
        Assert.Contains("_chapterTitle: " + Text(Resources.Load<ChapterSO>("Chapters/StarFace").chapterTitle2), screen);
        Assert.DoesNotContain("_buttonPlay", screen);
        Assert.DoesNotContain("_buttonReplay", screen);
        Assert.DoesNotContain("button _buttonNext", screen);
        app.Do("click _buttonCTA").Wait(1);
        Assert.Equal(typeof(ViewStarFace), Location);
    }

    [Fact]
    public void DiscoverListsTheChapterQuestionsOpensAnAnswerAndItsLinks()
    {
        using var app = AtChapterSelection();
        app.Do("click _buttonNext").Wait(1).Do("click _buttonCTA").Wait(1);
        Assert.Equal(typeof(ViewDiscoverQuestions), Location);
        // The expected question list is read from the second chapter's info cards, the same entry
        // reached by one Next.
        InfoCard[] cards = Story.GetPlayheadChapter(1).GetInfoCardList().cards;
        Assert.NotEmpty(cards);
        foreach (InfoCard card in cards) Assert.Contains("_text: " + Text(card.ButtonText), app.Screen);

        // The clone suffix and the index pick the first question button, which is checked against
        // cards[0].
        app.Do("click _buttonQuestion(Clone) 1").Wait(1);
        Assert.Equal(typeof(ViewDiscoverContent), Location);
        Assert.Contains("_textTitle: " + Text(cards[0].Title), app.Screen);
        // The screen dump shows line breaks in the body as " / ", so the expected text is
        // converted the same way.
        Assert.Contains("_textBody: " + Text(cards[0].BodyText).Replace("\n", " / "), app.Screen);
        // The two link buttons do not change view; each one only logs an OpenURL call.
        app.Do("click _buttonCern").Do("click _buttonGoogle");
        Assert.Contains("Log: [Application] OpenURL https://home.cern", app.Log);
        Assert.Contains("Log: [Application] OpenURL https://artsandculture.google.com", app.Log);

        app.Do("click _buttonBack").Wait(1);
        Assert.Equal(typeof(ViewDiscoverQuestions), Location);
        app.Do("click _buttonBack").Wait(1);
        Assert.Equal(typeof(ViewChapterSelection), Location);
        // Going back twice returns to the chapter selection still on the second entry.
        Assert.Contains("_chapterTitle: " + Text(Story.GetPlayheadChapter(1).GetTitle()), app.Screen);
        Assert.Empty(app.Errors);
    }
}
