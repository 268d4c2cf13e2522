// Jobs 14-18: hints and hand prompt, hand tracking, tap interactions, tap labels, AR labels and hotspots.
using System;
using System.Linq;
using System.Reflection;
using Localisation;
using UnityEngine;
using UView;
using Xunit;

/// <summary>
/// Runs the app through AppDriver, steps simulated time, and checks the hints, the hand prompt,
/// hand tracking, tap interactions and AR labels by reading live objects, private fields and the
/// log. A screen tap answers the hand detection and the F key answers the fist, so Chapter1,
/// Chapter and Particles can bring the story to a known point before the checks. Until polls a
/// condition in 0.2 s steps and fails with the screen dump. Many waits pass a small max, so a late
/// event fails the test. Each app is built in a using block so its driver is disposed when the test
/// ends.
/// </summary>
public class InteractionTests
{
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    static ViewController Views => Find<ViewController>();
    static Timeline Story => Find<Timeline>();
    static string Text(string key) => LocalisationController.instance.GetString(key);
    /// <summary>
    /// Reads a non-public instance field by name through reflection. A null object gives the type's
    /// default, so Hint and Prompt return null before their views exist.
    /// </summary>
    static T Field<T>(object o, string name) => o == null ? default : (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    // A user who did the onboarding: the logo, then the first chapter from its start.
    static AppDriver Chapter1() => new AppDriver().WithPrefs("\"keyCompletedOnboarding\":1").Start();

    // A returning user who plays chapter n (1..5) from the chapter selection.
    static AppDriver Chapter(int n)
    {
        // Continues from the welcome back view, then clicks _buttonNext n-1 times, waiting 0.5 s
        // after each click. For n = 3 that is two clicks before _buttonPlay.
        var app = new AppDriver().WithPrefs(AppDriver.ReturningUser).Start().Wait(1).Do("click _buttonContinue").Wait(1);
        for (int i = 1; i < n; i++) app.Do("click _buttonNext").Wait(0.5f);
        return app.Do("click _buttonPlay");
    }

    // Chapter 1 up to the particles: a hand, then a fist.
    static AppDriver Particles()
    {
        var app = Chapter1();
        Until(app, () => app.Log.Contains("Log: Detecting hand"));
        app.Do("tap 540 1200");
        Until(app, () => app.Log.Contains("Log: Detecting fist"));
        return app.Do("key F");
    }

    static void TapAt(AppDriver app, Vector3 world)
    {
        // WorldToScreenPoint gives pixel coordinates. The invariant culture writes them with a
        // period as the decimal separator, whatever the machine's culture.
        var p = Camera.main.WorldToScreenPoint(world);
        app.Do(FormattableString.Invariant($"tap {p.x} {p.y}"));
    }

    static Transform Pin => GameObject.Find("Earth").transform.Find("LocationTrigger(Clone)");
    // The AR labels shown (not scaled to zero or faded out), on the screen or beside it, as the particles drift at random.
    static string[] ARLabels() => Find<LabelFactory>().GetComponentsInChildren<TMPro.TMP_Text>()
        .Where(t => t.transform.lossyScale.x != 0 && (t.GetComponentInParent<CanvasGroup>()?.alpha ?? 1) > 0).Select(t => t.text).ToArray();
    /// <summary>
    /// Counts exact log lines, where Triggered only asks whether one exists. The pause test needs
    /// the count to see that a second stop has not come yet.
    /// </summary>
    static int Count(AppDriver app, string e) => app.Log.Count(l => l == "Log: Triggering event: " + e);

    // Steps frames until the condition holds (fails after max seconds).
    static void Until(AppDriver app, Func<bool> condition, float max = 40)
    {
        // The condition is checked before each step, so one that already holds costs no time. t
        // counts simulated seconds, and once it reaches max the assertion fails with the current
        // screen.
        for (float t = 0; !condition(); t += 0.2f)
        {
            Assert.True(t < max, "timed out at\n" + app.Screen);
            app.Wait(0.2f);
        }
    }

    /// <summary>
    /// Null while ViewHints is absent or its text field is unset.
    /// </summary>
    static string Hint() => Field<TMPro.TMP_Text>(Find<ViewHints>(), "_textHint")?.text;

    // Errors and exceptions, but the onboarding's events that a returning user's logo leaves without listeners.
    static string[] Errors(AppDriver app) => app.Errors.Where(e => !e.Contains("no event listeners")).ToArray();

    static bool Triggered(AppDriver app, string e) => app.Log.Contains("Log: Triggering event: " + e);

    // The hand prompt's shown state: "hand", "fist", or null while nothing is shown.
    static string Prompt() => Field<bool>(Find<ViewHandPrompt>(), "_showing") ? Field<string>(Find<ViewHandPrompt>(), "_currentState") : null;

    [Fact]
    public void HintsShowChangeAndHideAndTheHandPromptShowsWhenNoHandIsFound()
    {
        using var app = Chapter1();
        // The onboarded user starts at the logo, so the show-hand hint appears only after it, and
        // Until allows up to 40 s.
        Until(app, () => Hint() == Text("HintShowHand"));
        Assert.Contains("_textHint: " + Text("HintShowHand"), app.Screen);
        Assert.Contains("overlay ViewHandPrompt", app.Screen);
        // The hand prompt stays hidden for the first 6 s of the hint and is showing by 7.5 s.
        app.Wait(6);
        Assert.Null(Prompt());
        app.Wait(1.5f);
        Assert.Equal("hand", Prompt());

        app.Do("tap 540 1200");
        Until(app, () => Hint() == Text("HintMakeFist"));
        // Once a hand is found, the fist hint replaces the first hint without reopening the
        // prompt.
        Assert.Null(Prompt());
        app.Do("key F");
        // After the fist, the hints close within 1 s while the prompt overlay stays open, and the
        // prompt then closes within 5 s.
        Until(app, () => !Views.IsOverlayOpen<ViewHints>(), 1);
        Assert.True(Views.IsOverlayOpen<ViewHandPrompt>());
        Until(app, () => !Views.IsOverlayOpen<ViewHandPrompt>(), 5);
        Assert.True(Triggered(app, "SetTimelineStage"));
        Assert.Empty(Errors(app));
    }

    [Fact]
    public void StoryWaitsForTheHandAndTheFistAndTheBlobFollowsTheHand()
    {
        using var app = Chapter1();
        // Three seconds after hand detection starts with no hand, the blob has not been created.
        // The tap then gives CreateBlob within 0.5 s.
        Until(app, () => app.Log.Contains("Log: Detecting hand"));
        app.Wait(3);
        Assert.False(Triggered(app, "CreateBlob"));
        app.Do("tap 540 1200");
        Until(app, () => Triggered(app, "CreateBlob"), 0.5f);

        // A held touch at (300, 1400) moves the tracked hand. Its world position, projected back,
        // lies within 20 pixels of the touch, and the blob sits within 0.01 units of it.
        Input.QueueHold(new Vector2(300, 1400), 30);
        app.Wait(1.5f);
        var hand = Camera.main.WorldToScreenPoint(Find<MLTracker>().GetPosition());
        Assert.True((new Vector2(hand.x, hand.y) - new Vector2(300, 1400)).magnitude < 20, hand.ToString());
        Assert.True(Vector3.Distance(Find<Blob>().transform.position, Find<MLTracker>().GetPosition()) < 0.01f);

        Until(app, () => app.Log.Contains("Log: Detecting fist"));
        // The same wait applies to the fist: there is no InflateSpeck after 3 s until the F key.
        app.Wait(3);
        Assert.False(Triggered(app, "InflateSpeck"));
        app.Do("key F");
        Until(app, () => Triggered(app, "InflateSpeck"), 0.5f);
    }

    [Fact]
    public void WithoutAHandTheStoryGoesOnAtTheTimeoutThenTheBlobFollowsTheHandAndInflatesIntoTheHeat()
    {
        using var app = Chapter1();
        Until(app, () => app.Log.Contains("Log: Detecting hand"));
        // No tap follows hand detection, yet after 10.5 s the story has gone on, and a later held
        // touch still moves the tracked hand.
        app.Wait(10.5f);
        Input.QueueHold(new Vector2(300, 1400), 30);
        app.Wait(1.5f);
        var hand = Camera.main.WorldToScreenPoint(Find<MLTracker>().GetPosition());
        Assert.True((new Vector2(hand.x, hand.y) - new Vector2(300, 1400)).magnitude < 20, hand.ToString());

        // When the blob dissolves, the camera background uses the heat shimmer effect.
        Until(app, () => Triggered(app, "DissolveBlob"));
        Assert.Equal(GoogleARCore.ARCoreBackgroundRenderer.Effect.HeatShimmer, Camera.main.GetComponent<GoogleARCore.ARCoreBackgroundRenderer>().m_EffectType);
    }

    [Fact]
    public void HandPlacementExpandsTheStarAtAFistAfterTheHand()
    {
        using var app = Chapter1().Wait(2);
        // HandPlacement is added 2 s in, so it sees the tap and F key that follow. The star's size
        // reaches 1 to three decimals and the component disables itself.
        var placement = new GameObject("HandPlacement").AddComponent<HandPlacement>();
        app.Do("tap 540 1200").Do("key F").Wait(1);
        Assert.Equal(1f, placement.core.StarSize, 3);
        Assert.False(placement.enabled);
    }

    [Fact]
    public void TapPlaysTheProtonInteractionTheAtomCompletesByItselfAndAPauseHoldsIt()
    {
        using var app = Particles();
        Until(app, () => Views.IsOverlayOpen<ViewInteraction>());
        // The black-and-white actor is enabled while the proton interaction is open.
        Assert.True((ActorPool.FindActor<Blackwhite>() as Blackwhite).enabled);
        Assert.Equal(Text("HintTapProton"), Hint());
        // A tap on the raycast target ends the interaction within 6.5 s, and both the interaction
        // and hints overlays close.
        app.Wait(1).Do("click _raycastTarget");
        Until(app, () => Triggered(app, "InteractionStop"), 6.5f);
        Assert.False(Views.IsOverlayOpen<ViewInteraction>() || Views.IsOverlayOpen<ViewHints>());

        Until(app, () => Views.IsOverlayOpen<ViewInteraction>());
        // The second interaction is paused: the hints hide, and 14 s pass with no further
        // InteractionStop.
        app.Wait(1).Do("click _buttonPause");
        Assert.True(Find<ViewInteraction>().IsPaused());
        Assert.False(Field<bool>(Find<ViewHints>(), "_visible"));
        app.Wait(14);
        Assert.Equal(1, Count(app, "InteractionStop"));
        // Resuming shows the hints again. With no tap, the interaction logs auto complete within
        // 5.5 s and stops within 6.5 s after that.
        app.Do("click _buttonPause");
        Assert.False(Find<ViewInteraction>().IsPaused());
        Assert.True(Field<bool>(Find<ViewHints>(), "_visible"));
        Until(app, () => app.Log.Contains("Log: auto complete"), 5.5f);
        Until(app, () => Count(app, "InteractionStop") == 2, 6.5f);
        Assert.Empty(Errors(app));
    }

    [Fact]
    public void TheStarInteractionCompletesOnATapAndTheCameraOneOnlyOnThePin()
    {
        using (var app = Chapter(3))
        {
            Until(app, () => Views.IsOverlayOpen<ViewInteraction>());
            // pause, then pause again resumes the interaction
            app.Do("click _buttonPause").Do("click _buttonPause").Do("click _raycastTarget").Wait(0.5f);
            Assert.True(Triggered(app, "InteractionStop"));
            // The stop came from the tap, not from auto-completion.
            Assert.DoesNotContain("Log: auto complete", app.Log);
        }
        using (var app = Chapter(5))
        {
            // In chapter 5 the interaction waits for a tap. A tap on the pin's screen position
            // opens it within 2 s.
            Until(app, () => Triggered(app, "WaitForTap"));
            TapAt(app, Pin.position);
            Until(app, () => Views.IsOverlayOpen<ViewInteraction>(), 2);
            // After 8 s, a tap on the raycast target leaves the interaction open. Only a second
            // tap on the pin ends it, within 1 s.
            app.Wait(8).Do("click _raycastTarget").Wait(0.5f);
            Assert.True(Views.IsOverlayOpen<ViewInteraction>());
            TapAt(app, Pin.position);
            Until(app, () => Triggered(app, "InteractionStop"), 1);
            Assert.Empty(Errors(app));
        }
    }

    [Fact]
    public void TappingTheParticlesOrTheSunShowsTheirLabelsFor3SecondsOverBlackAndWhite()
    {
        using (var app = Particles())
        {
            Until(app, () => Triggered(app, "ShowQuarks"));
            // A tap at (540, 1200) once the quarks show opens the label view over black and white,
            // with the quark and gluon labels in that order.
            app.Do("tap 540 1200").Wait(0.5f);
            Assert.True(Views.IsOverlayOpen<ViewLabel>());
            Assert.True((ActorPool.FindActor<Blackwhite>() as Blackwhite).enabled);
            Assert.Equal(new[] { Text("TapInteractionQuark"), Text("TapInteractionGluon") }, ARLabels());
            // By 3.1 s after the tap the view and its labels are gone, and a tap at (540, 200)
            // opens no label view.
            app.Wait(2.6f);
            Assert.False(Views.IsOverlayOpen<ViewLabel>());
            Assert.Empty(ARLabels());
            app.Do("tap 540 200").Wait(0.5f);
            Assert.False(Views.IsOverlayOpen<ViewLabel>());
        }
        using (var app = Chapter(4))
        {
            Until(app, () => Triggered(app, "ShowProtoDisk"));
            // In chapter 4, a tap at (540, 960) once the proto disk shows lists the
            // second-generation star and proto disk labels.
            app.Do("tap 540 960").Wait(0.5f);
            Assert.Equal(new[] { Text("ARLabelSecondGenStar"), Text("ARLabelProtoDisk") }, ARLabels());
            app.Wait(2.6f);
            Assert.False(Views.IsOverlayOpen<ViewLabel>());
            Assert.Empty(Errors(app));
        }
    }

    [Fact]
    public void EachParticlePhaseHasItsLabels()
    {
        using var app = Chapter1();
        // Waits until a Blackwhite component exists before opening the label view for each phase.
        Until(app, () => UnityEngine.Object.FindObjectOfType<Blackwhite>() != null);
        foreach (var (phase, keys) in new[] { ("proton", "TapInteractionProton TapInteractionNeutron TapInteractionElectron"),
            ("nuclei", "TapInteractionProton TapInteractionHelium"), ("atom", "TapInteractionHydrogen TapInteractionHeliumAtom") })
        {
            // The label view is opened directly with each phase name, and the localised keys are
            // compared in order.
            Views.OpenOverlay<ViewLabel>(new LabelData(phase, null), false);
            app.Wait(0.5f);
            Assert.Equal(keys.Split(' ').Select(Text), ARLabels());
            // The CanvasGroups are collected before the wait, so the check after 3 s looks at the
            // groups that were shown, not at whatever exists then.
            var shown = Find<LabelFactory>().GetComponentsInChildren<CanvasGroup>();
            app.Wait(3);
            // at full time, in their last frame, the labels are faded out (not NaN)
            Assert.All(shown, g => Assert.Equal(0, g.alpha));
        }
    }

    [Fact]
    public void PlanetLabelsAndTheExplodeHotspotHideWhilePausedAndCleanUpRemovesThem()
    {
        using (var app = Chapter(3))
        {
            Until(app, () => Find<FirstGenStar>() != null);
            // prepareHotspot is called directly, and 0.2 s later the explode label is the only one
            // shown.
            Find<FirstGenStar>().prepareHotspot();
            app.Wait(0.2f);
            Assert.Equal(new[] { Text("ARLabelExplode") }, ARLabels());
            // Pausing hides the label and resuming shows it again. Clicking the object named
            // Button removes it.
            app.Do("click _buttonPause");
            Assert.Empty(ARLabels());
            app.Do("click _buttonPause");
            Assert.Equal(new[] { Text("ARLabelExplode") }, ARLabels());
            app.Do("click Button").Wait(0.2f);
            Assert.Empty(ARLabels());
        }
        using (var app = Chapter(5))
        {
            // In chapter 5, pausing hides every planet label, and after resuming Mars is among
            // those shown.
            Until(app, () => ARLabels().Contains(Text("ARLabelEarth")));
            app.Do("click _buttonPause");
            Assert.Empty(ARLabels());
            app.Do("click _buttonPause");
            Assert.Contains(Text("ARLabelMars"), ARLabels());
            Until(app, () => Triggered(app, "WaitForTap"));
            // Opening the pin interaction removes every LabelHelper under the label factory.
            TapAt(app, Pin.position);
            Until(app, () => Triggered(app, "InteractionStart"), 2);
            Assert.Empty(Find<LabelFactory>().GetComponentsInChildren<LabelHelper>());
            Assert.Empty(Errors(app));
            // A second tap on the pin ends the interaction within 1 s.
            TapAt(app, Pin.position);
            Until(app, () => Triggered(app, "InteractionStop"), 1);
        }
    }
}
