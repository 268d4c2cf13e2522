// Jobs 1-3: boot and its routes, settings kept across restarts, the logo with its title voice-over.
using System;
using System.IO;
using System.Linq;
using Localisation;
using UnityEngine;
using UView;
using Xunit;

/// <summary>
/// Checks the boot routes, settings kept across restarts, the logo's title voice-over, a restart
/// from the end view, and the error shown when an asset bundle is missing. Each test starts an
/// AppDriver with or without preferences and reads the current location type from the
/// ViewController. The settings test carries Prefs from one run into the next.
/// </summary>
public class StartTests
{
    static ViewController Views => UnityEngine.Object.FindObjectOfType<ViewController>();
    static Type Location => Views.currentLocation?.GetType();

    [Fact]
    public void FirstStartGoesFromLoadingToLogoToOnboarding()
    {
        // One second in, the bootstrap has been shown and the logo is current. 3.5 s later the
        // onboarding shows its welcome.
        using var app = new AppDriver().Start().Wait(1);
        Assert.Contains("Log: [UView] show ViewBootstrap (Location)", app.Log);
        Assert.Equal(typeof(ViewLogo), Location);
        app.Wait(3.5f);
        Assert.Equal(typeof(ViewOnBoarding), Location);
        Assert.Contains("Welcome!", app.Screen);
        Assert.Empty(app.Errors);
    }

    [Fact]
    public void SettingsChangedInOneRunAreThereInTheNext()
    {
        string prefs;
        using (var first = new AppDriver().Start().Wait(1))
        {
            prefs = first.Prefs;
            // A fresh run has subtitles off and ARMode 1, and each setting is then changed.
            var settings = ApplicationController.Instance;
            Assert.False(settings.SubtitlesEnabled);
            Assert.Equal(1, settings.ARMode);
            settings.SetSubtitlesEnabled(true);
            settings.SetSoundEnabled(false);
            settings.SetLanguage("de");
            settings.SetARMode(2);
            settings.SetHasSeenTimelinePrompt(true);
            settings.SetCompletedOnboarding(true);
            settings.SetCompletedHandDetection(true);
        }
        // After the first driver is disposed the listener volume is 1 again, so the 0 in the
        // second run comes from the saved preferences.
        Assert.Equal(1f, AudioListener.volume);

        using var second = new AppDriver(prefs).Start().Wait(1);
        var kept = ApplicationController.Instance;
        Assert.True(kept.SubtitlesEnabled && !kept.SoundEnabled && kept.HasSeenTimelinePrompt && kept.HasCompletedOnboarding && kept.HasCompletedHandDetection);
        Assert.Equal(2, kept.ARMode);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal("de", LocalisationController.instance.currentLanguage);
        // With onboarding done, the second run opens the welcome back view in German.
        Assert.Equal(typeof(ViewWelcomeBack), Location);
        Assert.Contains("Willkommen zurück", second.Screen);
    }

    [Fact]
    public void BootRoutesAReturningUserByWhatThePreferencesAndThePhoneSay()
    {
        // A returning user with the camera goes to welcome back. Without it, the logo shows first
        // and the permission view follows by 7.5 s.
        using (var app = new AppDriver().WithPrefs(AppDriver.ReturningUser).Start().Wait(1))
        {
            Assert.Equal(typeof(ViewWelcomeBack), Location);
            Assert.Empty(app.Errors);
        }
        using (var app = new AppDriver().WithPrefs(AppDriver.ReturningUser).Start("camera").Wait(1))
        {
            Assert.Equal(typeof(ViewLogo), Location);
            app.Wait(6.5f);
            Assert.Equal(typeof(ViewPermission), Location);
        }
    }

    [Fact]
    public void LogoPlaysTheTitleVoiceOverThenTheStoryStarts()
    {
        // With only onboarding completed, the logo plays the 1_0 voice-over while chapter 0 is
        // current, and the main view follows 8 s later.
        using var app = new AppDriver().WithPrefs("\"keyCompletedOnboarding\":1").Start().Wait(1);
        Assert.Equal(typeof(ViewLogo), Location);
        Assert.Equal("Sound: 1_0", SoundController.Instance.GetCurrentVO()?.name);
        var timeline = UnityEngine.Object.FindObjectOfType<Timeline>();
        Assert.Same(timeline.GetChapter(0), timeline.GetCurrentChapter());
        app.Wait(8);
        Assert.Equal(typeof(ViewMain), Location);
        // the intro's page and permission events find no onboarding view here: the event manager completes them
        Assert.All(app.Errors, e => Assert.StartsWith("Error: no event listeners for : ", e));
    }

    [Fact]
    public void RestartFromTheEndScreenShowsTheLogoAndRestartsTheTimeline()
    {
        using var app = new AppDriver().WithPrefs(AppDriver.ReturningUser).Start().Wait(1);
        // The timeline is taken before the restart, so the last check shows that the same Timeline
        // has returned to chapter 1.
        var timeline = UnityEngine.Object.FindObjectOfType<Timeline>();
        Views.ChangeLocation<ViewEnd>();
        app.Wait(1).Do("click _buttonRestart");
        Assert.Equal(typeof(ViewLogo), Location);
        app.Wait(8);
        Assert.Equal(typeof(ViewMain), Location);
        Assert.Same(timeline.GetChapter(1), timeline.GetCurrentChapter());
    }

    [Fact]
    public void AMissingBundleListingShowsTheLoadingError()
    {
        // Copies Resources and StreamingAssets to a unique temporary folder, leaving out files
        // whose names end in voiceover, then points dataPath at the copy.
        string assets = Application.dataPath, copy = Path.Combine(Path.GetTempPath(), "bigbang-assets-" + Guid.NewGuid().ToString("N"));
        foreach (string file in new[] { "Resources", "StreamingAssets" }.SelectMany(d => Directory.GetFiles(Path.Combine(assets, d), "*", SearchOption.AllDirectories)).Where(f => !f.EndsWith("voiceover")))
        {
            string target = Path.Combine(copy, Path.GetRelativePath(assets, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        try
        {
            Application.dataPath = copy;
            // Boot stays on the bootstrap view with the loading error, and the failed voiceover
            // bundle load is logged.
            using var app = new AppDriver().Start().Wait(2);
            Assert.Equal(typeof(ViewBootstrap), Location);
            Assert.Contains("_textTitle: Something went wrong", app.Screen);
            Assert.Contains("_textMessage: The story could not be loaded.", app.Screen);
            Assert.Contains(app.Errors, e => e.Contains("Failed to load AssetBundle voiceover"));
        }
        finally
        {
            // dataPath is restored and the copy deleted even when an assertion fails.
            Application.dataPath = assets;
            Directory.Delete(copy, true);
        }
    }
}
