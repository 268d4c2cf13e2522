// Voice-over and subtitles, sound, the menu and its pages, analytics (jobs 12, 13, 25, 26).
using System.Linq;
using Localisation;
using SoundLib;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks the menu pages, settings and analytics log, voice-overs with subtitles, and chapter
/// sounds through the pool actors that carry their AudioSources. Returning appends a settings
/// fragment such as ,"keySubtitles":1 to the ReturningUser preferences, or restarts from an earlier
/// run's preferences, then waits 3 s. AudioListener.volume and the current language outlast a run,
/// so the tests that change them set them back at the end.
/// </summary>
public class SoundMenuTests
{
    // A returning user: onboarding and hand detection done, plus the given settings.
    // (Or, given the folder of an earlier run, that run's user again.)
    static AppDriver Returning(string prefs = null, string settings = "") =>
        (prefs == null ? new AppDriver().WithPrefs(AppDriver.ReturningUser + settings) : new AppDriver(prefs)).Start().Wait(3);

    /// <summary>
    /// From the welcome back view, Continue opens the chapter selection and Menu opens the menu.
    /// </summary>
    static AppDriver ToMenu(AppDriver app) => app.Do("click _buttonContinue").Wait(1).Do("click _buttonMenu").Wait(1);

    // Chapter selection, browse to the third chapter (Supernova: music, then the voice-over 4_1) and play it.
    static AppDriver PlayChapter3(AppDriver app) => app.Do("click _buttonContinue").Wait(1).Do("click _buttonNext").Wait(0.5f).Do("click _buttonNext").Wait(0.5f).Do("click _buttonPlay");

    /// <summary>
    /// The voice-over now playing; null once it has ended.
    /// </summary>
    static Sound VO => SoundController.Instance.GetCurrentVO();

    /// <summary>
    /// The AudioSource of the pool actor named after the effect, or null when no such actor is in
    /// the pool.
    /// </summary>
    static AudioSource Source(string effect) => ActorPool.FindActor(effect)?.GetComponent<AudioSource>();

    static string Location => Object.FindObjectOfType<UView.ViewController>().currentLocation?.GetType().Name;

    [Fact]
    public void MenuPagesOpenAndBackReturnsSettingsAreKeptAndTracked()
    {
        string prefs;
        using (var app = ToMenu(Returning()))
        {
            prefs = app.Prefs;
            Assert.Equal("ViewMenu", Location);
            Assert.Contains("_textTitle: Menu", app.Screen);
            // Each entry opens its page, and Back returns to the menu.
            foreach (var (entry, page) in new[] { ("_buttonTranscripts", "ViewTranscripts"), ("_buttonAbout", "ViewAbout"), ("_buttonHelp", "ViewHelpContent") })
            {
                app.Do("click " + entry).Wait(1);
                Assert.Equal(page, Location);
                app.Do("click _buttonBack").Wait(1);
                Assert.Equal("ViewMenu", Location);
            }
            // Subtitles are turned on, German is chosen with Escape as back, then the sound is
            // toggled. The listener volume drops to 0 and the title reads Menü.
            app.Do("click _buttonSubtitles").Wait(1).Do("click _buttonOn").Do("click _buttonBack").Wait(1);
            app.Do("click _buttonLanguages").Wait(1).Do("click _buttonGerman").Do("key Escape").Wait(1);
            app.Do("click _toggleSound").Do("click _buttonSpace");
            Assert.Equal(0f, AudioListener.volume);
            Assert.Contains("_textTitle: Menü", app.Screen);
            // The screen view, the language button and a single ui_click are each logged.
            Assert.Contains("Log: [Analytics] screen Menu (Menu)", app.Log);
            Assert.Contains("Log: [Analytics] event button name=Language, info=de", app.Log);
            Assert.Contains(app.Log, l => l.Contains("plays ui_click once"));
            Assert.Empty(app.Errors);
        }
        // Volume is reset before the second run, so its 0 must come from the saved preferences.
        AudioListener.volume = 1;
        using (var again = Returning(prefs))
        {
            Assert.Equal("de", LocalisationController.instance.currentLanguage);
            Assert.True(ApplicationController.Instance.SubtitlesEnabled);
            Assert.Equal(0f, AudioListener.volume);
            Assert.Equal(0, ApplicationController.Instance.ARMode);
        }
        // Language and volume are static, so they are set back for the other tests.
        LocalisationController.instance.currentLanguage = "en";
        AudioListener.volume = 1;
    }

    [Fact]
    public void VoiceOverPlaysWithSubtitlesAndSwitchesLanguageAtTheSameTime()
    {
        using var app = PlayChapter3(Returning(settings: ",\"keySubtitles\":1")).Wait(1);
        Assert.Equal("4_1", VO.GetComponent<AudioSource>().clip.name);
        Assert.Contains("_textSubtitles: This star has used up its fuel.", app.Screen);
        // 2.5 s later the subtitle has moved on to the next line.
        app.Wait(2.5f);
        Assert.Contains("_textSubtitles: Tap it to see what happens.", app.Screen);

        app.Do("click _buttonChapters").Wait(1).Do("click _buttonMenu").Wait(1).Do("click _buttonLanguages").Wait(1);
        // The elapsed time is read before switching to Italian. After the menu closes, the clip is
        // 4_1_it, its position is within 0.2 s of that time, and the Italian line is shown.
        float at = VO.getElapsedTime();
        app.Do("click _buttonItalian").Do("key Escape").Wait(1).Do("key Escape").Wait(1).Do("click _buttonClose").Wait(0.1f);
        Assert.Equal("4_1_it", VO.GetComponent<AudioSource>().clip.name);
        Assert.InRange(VO.getElapsedTime(), at, at + 0.2f);
        Assert.Contains("_textSubtitles: Toccala per vedere.", app.Screen);
        // The interaction overlay waits for the voice-over. It opens only after the remaining time
        // has passed and the current voice-over is null.
        Assert.DoesNotContain("overlay ViewInteraction", app.Screen);
        app.Wait(VO.GetRemainingTime() + 0.5f);
        Assert.Null(VO);
        Assert.Contains("overlay ViewInteraction", app.Screen);
        Assert.Empty(app.Errors);
        LocalisationController.instance.currentLanguage = "en";
    }

    // A voice-over whose lines lack the current language plays with no subtitle.
    [Fact]
    public void AVoiceOverWithNoLinesInTheLanguagePlaysWithNoSubtitle()
    {
        using var app = Returning(settings: ",\"keySubtitles\":1");
        // The English groups are removed from the loaded 1_0 voice-over, which is then played
        // through the PlayVO event with subtitles on. The clip plays and no subtitle is set.
        VoiceOver title = VoiceOverController.Instance.GetVoiceOverForID("1_0");
        title.groups = title.groups.Where(g => g.language != "en").ToArray();
        EventManager.TriggerEvent("PlayVO", "1_0", null);
        app.Wait(1);
        Assert.Equal("1_0", VO.GetComponent<AudioSource>().clip.name);
        Assert.Null(VoiceOverController.Instance.currentSubtitle);
        Assert.Empty(app.Errors);
    }

    // The French 3_2 outlasts its episode's 10 s wait: the next episode waits for that voice-over, and the story moves on.
    [Fact]
    public void AVoiceOverOutlastingItsEpisodesWaitIsWaitedForAndTheStoryMovesOn()
    {
        // In French with last chapter 1, replaying for 30 s ends in the playhead's chapter 2 with
        // no errors.
        using var app = Returning(settings: ",\"keyLanguage\":\"fr\",\"keyLastChapter\":1");
        app.Do("click _buttonContinue").Wait(1).Do("click _buttonReplay").Wait(30);
        var timeline = Object.FindObjectOfType<Timeline>();
        Assert.Same(timeline.GetPlayheadChapter(2), timeline.GetCurrentChapter());
        Assert.Empty(app.Errors);
    }

    // At 24 frames a second the last 1% of the 3 s voice-over 6_2 and of a 4 s sound falls between two frames:
    // both still end, leave the pool, and the voice-over's event completes.
    [Fact]
    public void ShortSoundsEndingBetweenTwoFramesEndAndLeaveThePool()
    {
        using var app = Returning();
        // A paused chapter holds the episode, so only its PlayVOAndWait event runs. 96 steps of
        // 1/24 s give 4 s for the 3 s clip.
        var held = new Chapter();
        held.Pause();
        new Episode(new[] { new StringDict { mEvent = "PlayVOAndWait", mParamater = "6_2" } }, held).Trigger();
        for (int i = 0; i < 24 * 4; i++) Player.Step(1 / 24f);
        Assert.Null(VO);
        Assert.Contains("Log: Event: PlayVOAndWait completed.", app.Log);

        PlayChapter3(app).Wait(1);
        SoundController.Instance.PlaySoundAtPosition("star_collapse_1", Vector3.one);
        // 120 steps (5 s) let the 4 s sound end and leave the pool.
        for (int i = 0; i < 24 * 5; i++) Player.Step(1 / 24f);
        Assert.Null(ActorPool.FindActor("star_collapse_1"));
    }

    [Fact]
    public void ChapterSoundsLoadPlayLoopFadeDimAndFollowPositionsAndActors()
    {
        using var app = PlayChapter3(Returning()).Wait(1);
        // The chapter music loops and fades in: its volume is between 0.3 and 0.7 at 1 s in, and
        // full 1.5 s later.
        AudioSource music = Source("music_star_prev");
        Assert.True(music.isPlaying && music.loop);
        Assert.InRange(music.volume, 0.3f, 0.7f);
        app.Wait(1.5f);
        Assert.Equal(1f, music.volume);

        var sound = SoundController.Instance;
        // After 1 s of dimming, the star sound's volume is between 0.19 and 0.3.
        sound.DimSoundEffectWithTime("star_sound_1", 2f, 0.2f);
        app.Wait(1);
        Assert.InRange(Source("star_sound_1").volume, 0.19f, 0.3f);
        // A sound played at a position is fully 3D at that point, and one played with an actor
        // uses that actor's game object.
        sound.PlaySoundAtPosition("star_collapse_1", new Vector3(1, 2, 3));
        AudioSource collapse = Source("star_collapse_1");
        Assert.Equal(new Vector3(1, 2, 3), collapse.transform.position);
        Assert.Equal(1f, collapse.spatialBlend);
        sound.PlaySoundWithActor("sfx_supernova", ActorPool.FindActor<FirstGenStar>().GetActorName());
        Assert.Same(ActorPool.FindActor<FirstGenStar>().gameObject, Source("sfx_supernova").gameObject);
        // Fading the music for 1 s removes its actor by 1.2 s, and the collapse sound is gone 5 s
        // after that.
        sound.FadeoutSoundEffect("music_star_prev", 1f);
        app.Wait(1.2f);
        Assert.Null(ActorPool.FindActor("music_star_prev"));
        app.Wait(5);
        Assert.Null(ActorPool.FindActor("star_collapse_1"));
        Assert.Empty(app.Errors);
    }
}
