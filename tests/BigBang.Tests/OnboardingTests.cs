// Jobs 4-6: the onboarding pages and permission requests, the camera permission recovery, the back key.
using System;
using UnityEngine;
using UView;
using Xunit;

/// <summary>
/// Runs first-run and returning users through the onboarding pages, the permission requests and the
/// back key, checking the current location's type, the screen dump and the log. Start takes the
/// names of permissions to deny, and the grant and revoke commands change them while the app runs.
/// Preferences are read from Prefs inside one run's using block and handed to a new AppDriver to
/// check what the next run keeps.
/// </summary>
public class OnboardingTests
{
    static ViewController Views => UnityEngine.Object.FindObjectOfType<ViewController>();
    static Type Location => Views.currentLocation?.GetType();

    /// <summary>
    /// Starts with the ReturningUser preferences, denies each named permission, and waits 1 s.
    /// </summary>
    static AppDriver Returning(params string[] denied) => new AppDriver().WithPrefs(AppDriver.ReturningUser).Start(denied).Wait(1);

    [Fact]
    public void AFirstRunGoesThroughThePagesKeepsTheSubtitlesChoiceAndStartsTheStory()
    {
        string prefs;
        // With no preferences, the logo gives way to the onboarding within 6 s. The first page has
        // Next but no Prev.
        using (var app = new AppDriver().Start().Wait(6))
        {
            prefs = app.Prefs;
            Assert.Equal(typeof(ViewOnBoarding), Location);
            Assert.Contains("button _buttonNext", app.Screen);
            Assert.DoesNotContain("button _buttonPrev", app.Screen);
            // the page shows its icon and its lines, each in its own image
            var page = UnityEngine.Object.FindObjectOfType<OnboardingHorizontalScroll>().activeDisplay.transform;
            Assert.Equal("onboarding_welcome", page.Find("_imageIcon").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.Equal("onboarding_welcome_lines", page.Find("_imageLines").GetComponent<UnityEngine.UI.Image>().sprite.name);
            // Two Nexts, then Yes and Next, reach the last page, which asks about subtitles and
            // has only Prev.
            app.Do("click _buttonNext").Wait(0.5f).Do("click _buttonNext").Wait(0.5f).Do("click _buttonYes").Do("click _buttonNext").Wait(0.5f);
            Assert.Contains("button _buttonPrev", app.Screen);
            Assert.DoesNotContain("button _buttonNext", app.Screen);
            Assert.Contains("Would you like subtitles?", app.Screen);
            // Answering Yes turns subtitles on, completes the camera request, marks onboarding
            // done and shows the logo. Eight seconds later the main view runs chapter 1.
            app.Do("click _buttonYes").Wait(1);
            Assert.True(ApplicationController.Instance.SubtitlesEnabled);
            Assert.Contains(app.Log, l => l.Contains("Event: RequestCameraPersmission completed"));
            Assert.Equal(typeof(ViewLogo), Location);
            Assert.True(ApplicationController.Instance.HasCompletedOnboarding);
            app.Wait(8);
            Assert.Equal(typeof(ViewMain), Location);
            var timeline = UnityEngine.Object.FindObjectOfType<Timeline>();
            Assert.Same(timeline.GetChapter(1), timeline.GetCurrentChapter());
            Assert.Empty(app.Errors);
        }
        // The next run from the saved preferences keeps subtitles on and goes straight to the
        // logo.
        using var again = new AppDriver(prefs).Start().Wait(1);
        Assert.True(ApplicationController.Instance.SubtitlesEnabled);
        Assert.Equal(typeof(ViewLogo), Location);
    }

    [Fact]
    public void TheNoAnswerTurnsSubtitlesOffAndADeniedLocationStillMovesOn()
    {
        using var app = new AppDriver().Start("location").Wait(6);
        // With location denied, answering No turns subtitles off. The denial is logged and the
        // logo still follows.
        app.Do("click _buttonNext").Do("click _buttonNext").Wait(0.5f).Do("click _buttonNext").Wait(0.5f).Do("click _buttonNo").Wait(1);
        Assert.False(ApplicationController.Instance.SubtitlesEnabled);
        Assert.Contains(app.Log, l => l.Contains("AskLocationPermissions NOT GRANTED"));
        Assert.Equal(typeof(ViewLogo), Location);
    }

    [Fact]
    public void ADeniedCameraShowsItsPageWithSettingsAndTheStoryGoesOnOnceGranted()
    {
        using var app = new AppDriver().Start("camera").Wait(6);
        // With the camera denied, Yes on the subtitles page leaves the onboarding on its camera
        // page. Settings logs an activity start, and granting the camera moves on to the logo.
        app.Do("click _buttonNext").Wait(0.5f).Do("click _buttonNext").Wait(0.5f).Do("click _buttonNext").Wait(0.5f).Do("click _buttonYes").Wait(1);
        Assert.Equal(typeof(ViewOnBoarding), Location);
        Assert.Contains("Big Bang AR needs your camera", app.Screen);
        app.Do("click _buttonSettings");
        Assert.Contains(app.Log, l => l.Contains("startActivity"));
        app.Do("grant camera").Wait(1);
        Assert.Equal(typeof(ViewLogo), Location);
    }

    [Fact]
    public void ThePermissionViewAsksTheSettingsAndOnceGrantedWelcomesBackAlsoWhenTakenDuringTheStory()
    {
        // A returning user without the camera reaches the permission view 7.5 s after start. It
        // stays there after Settings until the camera is granted, then shows the welcome back
        // view.
        using var app = Returning("camera").Wait(6.5f);
        Assert.Equal(typeof(ViewPermission), Location);
        app.Do("click _buttonSettings").Wait(1);
        Assert.Contains(app.Log, l => l.Contains("startActivity"));
        Assert.Equal(typeof(ViewPermission), Location);
        app.Do("grant camera").Wait(1);
        Assert.Equal(typeof(ViewWelcomeBack), Location);

        app.Do("click _buttonContinue").Wait(1).Do("click _buttonReplay").Wait(2);
        Assert.Equal(typeof(ViewMain), Location);
        // Revoking the camera while the story plays returns to the permission view with the
        // timeline overlay closed.
        app.Do("revoke camera").Wait(1);
        Assert.Equal(typeof(ViewPermission), Location);
        Assert.False(Views.IsOverlayOpen<ViewTimeline>());
        app.Do("click _buttonSettings").Do("grant camera").Wait(1);
        Assert.Equal(typeof(ViewWelcomeBack), Location);
        Assert.Empty(app.Errors);
    }

    [Fact]
    public void TheBackKeyClosesTheAppFromTheWelcomeBackView()
    {
        using var app = Returning();
        Assert.Equal(typeof(ViewWelcomeBack), Location);
        // Escape on the welcome back view requests quit and logs moveTaskToBack.
        app.Do("key Escape");
        Assert.True(Application.quitRequested);
        Assert.Contains(app.Log, l => l.Contains("moveTaskToBack"));
    }

    [Fact]
    public void TheBackKeyOnAMenuPageGoesBackToTheMenu()
    {
        using var app = Returning();
        // Escape on a menu page returns to the menu without requesting quit.
        Views.ChangeLocation<ViewAbout>(0);
        app.Wait(1).Do("key Escape").Wait(1);
        Assert.Equal(typeof(ViewMenu), Location);
        Assert.False(Application.quitRequested);
    }
}
