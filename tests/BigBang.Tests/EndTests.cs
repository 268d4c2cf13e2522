// Jobs 23 and 24: the Earth-end quote, the star selfie and the end screen.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class EndTests
{
    // A returning user (onboarding and hand detection done, last chapter the Earth), at the welcome back.
    static AppDriver Returning(params string[] denied) =>
        new AppDriver().WithPrefs(AppDriver.ReturningUser + ",\"keyLastChapter\":4").Start(denied).Wait(2);

    // From the chapter selection's star-selfie entry, closing the star face leads to the end screen.
    static AppDriver AtEnd()
    {
        // Each Wait gives the view change time before the next click; a click landing
        // mid-transition can miss its button.
        var app = Returning().Do("click _buttonContinue").Wait(1).Do("click _buttonNext").Wait(0.5f).Do("click _buttonCTA").Wait(1.5f).Do("click _buttonClose").Wait(1.5f);
        Assert.Contains("location ViewEnd", app.Screen);
        return app;
    }

    /// <summary>
    /// With no Gallery folder, nothing was saved: an empty array lets Assert.Empty pass rather than
    /// throwing.
    /// </summary>
    static string[] Gallery(AppDriver app) =>
        Directory.Exists(Path.Combine(app.Prefs, "Gallery")) ? Directory.GetFiles(Path.Combine(app.Prefs, "Gallery"), "*", SearchOption.AllDirectories) : new string[0];

    [Fact]
    public void EarthEndQuoteLeadsToTheStarSelfieThatTakesSavesAndRetakes()
    {
        using var app = Returning();
        // the Earth chapter from the children of the stars on (its earlier episodes are other jobs')
        var earth = Resources.Load<ChapterSO>("Chapters/Chapter5");
        // This edits the loaded chapter asset in place, so the replay starts at the first episode
        // that triggers CreateChildrenOfStars. If no episode has that event, the chapter is left
        // with none.
        earth.episodes = earth.episodes.SkipWhile(ep => !ep.events.Any(e => e.mEvent == "CreateChildrenOfStars")).ToArray();
        app.Do("click _buttonContinue").Wait(2).Do("click _buttonReplay").Wait(8);
        Assert.Contains("overlay ViewEarthEnd", app.Screen);
        Assert.Contains("child of the stars", app.Screen);

        app.Do("click _buttonContinue").Wait(1);
        // Continue destroys the music at once, but the quote overlay stays up for about another
        // second.
        Assert.Contains("Log: destroy sound effect: music_future", app.Log);
        Assert.Contains("overlay ViewEarthEnd", app.Screen);
        app.Wait(4);
        Assert.DoesNotContain("ViewEarthEnd", app.Screen);
        Assert.Contains("location ViewStarFace", app.Screen);
        Assert.Contains(app.Log, l => l.Contains("WebCamTexture: Play Front Camera"));

        // Only 0.1 s later, the preview is up and exactly one photo is already in the gallery.
        app.Do("click _buttonCamera").Wait(0.1f);
        Assert.NotNull(Object.FindObjectOfType<ComponentCameraPreview>());
        // the photo is named as a picture: .png its only extension
        Assert.Matches(@"^[^.]*\.png$", Path.GetFileName(Assert.Single(Gallery(app))));
        // After 2 s, the retake button has replaced the camera button.
        app.Wait(2);
        Assert.Contains("button _buttonRetake", app.Screen);
        Assert.DoesNotContain("button _buttonCamera", app.Screen);

        app.Do("click _buttonRetake").Wait(2);
        Assert.Contains("button _buttonCamera", app.Screen);
        Assert.DoesNotContain("button _buttonRetake", app.Screen);
        Assert.Empty(app.Errors);
    }

    [Fact]
    public void DeniedGalleryKeepsNoPhotoAndDoneReturnsToTheChapterSelection()
    {
        // With the gallery permission denied, taking a photo still reaches the retake state but
        // writes no file.
        using var app = Returning("gallery");
        app.Do("click _buttonStarSelfie").Wait(1.5f).Do("click _buttonCamera").Wait(2);
        Assert.Empty(Gallery(app));
        Assert.Contains("Log: [NativeGallery] permission denied", app.Log);
        Assert.Contains("button _buttonRetake", app.Screen);
        // opened from the welcome back, the star face goes back to the chapter selection
        app.Do("click _buttonDone").Wait(1);
        Assert.Contains("location ViewChapterSelection", app.Screen);
    }

    [Fact]
    public void EndScreenNewPhotoReturnsToItAndDiscoverMoreOpensTheLastChapter()
    {
        using var app = AtEnd();
        app.Do("click _buttonRetake").Wait(1.5f);
        Assert.Contains("location ViewStarFace", app.Screen);
        app.Do("click _buttonClose").Wait(1.5f);
        Assert.Contains("location ViewEnd", app.Screen);

        app.Do("click _buttonChapters").Wait(1);
        Assert.Contains("location ViewChapterSelection", app.Screen);
        Assert.Contains("The Earth", app.Screen);
        // Index 4 is the keyLastChapter that Returning stores, so the chapter selection reopens on
        // it.
        Assert.Equal(4, Object.FindObjectOfType<Timeline>().GetPlayheadChapterIndex());
        Assert.Empty(app.Errors);
    }

    [Fact]
    public void EndScreenBackClosesTheAppAndRestartPlaysTheFirstChapterAfterTheLogo()
    {
        using var app = AtEnd();
        // Quitting is only requested, so the app stays driven and the restart click below still
        // runs.
        app.Do("key Escape");
        Assert.True(Application.quitRequested);

        app.Do("click _buttonRestart").Wait(1);
        Assert.Contains("location ViewLogo", app.Screen);
        // The logo takes under 6 s before the first chapter plays from playhead index 0.
        app.Wait(6);
        Assert.Contains("location ViewMain", app.Screen);
        Assert.Contains("The Big Bang", app.Screen);
        Assert.Equal(0, Object.FindObjectOfType<Timeline>().GetPlayheadChapterIndex());
    }
}
