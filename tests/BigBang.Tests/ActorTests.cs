// The story's actors (jobs 19-22) driven by the real chapter data from the host's scenes: a chapter is reached as
// the chapter selection plays it, the phone's hand, fist, turns and taps come from the stand-in input.
using System.Collections.Generic;
using System.Linq;
using GoogleARCore;
using UnityEngine;
using UView;
using Xunit;

/// <summary>
/// Drives the app through AppDriver and checks the story's actors frame by frame: Start clicks
/// through the onboarding until the timeline's current chapter is its chapter 1, and Play then
/// moves the playhead to a chosen chapter. Each test waits in short steps, finds live actors
/// through ActorPool and reads their private state fields by reflection with F. Track keeps a state
/// only when it changes, and Before asserts that named states were reached in the given order.
/// Every test disposes its driver with using, and most end by asserting that no error or exception
/// was logged.
/// </summary>
public class ActorTests
{
    // Boots the app and goes through the onboarding as a user does, up to the story's first chapter.
    static AppDriver Start(string prefs = null, params string[] denied)
    {
        // Waits 8 seconds after the boot before the first click.
        var app = new AppDriver(prefs).Start(denied).Wait(8);
        var timeline = Object.FindObjectOfType<Timeline>();
        // At most 30 steps of 2 seconds; each clicks _buttonYes when the screen lists it and
        // _buttonNext otherwise, and the loop stops once the current chapter is the one at index
        // 1.
        for (int i = 0; i < 30 && timeline.GetCurrentChapter() != timeline.GetChapter(1); i++)
            app.Do(app.Screen.Contains("button _buttonYes") ? "click _buttonYes" : "click _buttonNext").Wait(2);
        return app;
    }

    // Plays the chapter at this playhead index from its clean start, as the chapter selection does, once the
    // first chapter waits for the hand.
    static AppDriver Play(AppDriver app, int chapter)
    {
        // Waits up to 60 steps of half a second for the log line "Detecting hand" before the
        // playhead is moved.
        for (int i = 0; i < 60 && !app.Log.Any(l => l.Contains("Detecting hand")); i++) app.Wait(0.5f);
        var timeline = Object.FindObjectOfType<Timeline>();
        timeline.SetPlayheadChapter(chapter);
        timeline.Resume(Timeline.PauseType.ChapterSelect);
        return app;
    }

    static object F(object o, string name)
    {
        // Walks up the base types because GetField with NonPublic does not return private fields
        // declared in a base class; gives null when no type in the chain has the field.
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            if (f != null) return f.GetValue(o);
        }
        return null;
    }

    /// <summary>
    /// The truth test on a UnityEngine.Object skips destroyed actors still in the pool; gives the
    /// first match, or null when none is live.
    /// </summary>
    static T Actor<T>(string name = null) where T : Actor =>
        ActorPool.actors.Where(a => a && a is T && (name == null || a.name == name)).Cast<T>().FirstOrDefault();

    // Adds the value to the list when it differs from the last one.
    static void Track(List<string> seen, object value)
    {
        // Compares string forms, so a state that holds over many frames is listed once; A, A, B, A
        // gives A, B, A, and null values add nothing.
        if (value != null && (seen.Count == 0 || seen[^1] != value.ToString())) seen.Add(value.ToString());
    }

    /// <summary>
    /// Checks each neighbouring pair of names: the first must be present and its first index below
    /// the second's. A missing later name gives -1 and fails the pair, and the failure message
    /// shows the whole seen list.
    /// </summary>
    static void Before(List<string> seen, params string[] order) =>
        Assert.True(order.Select(s => seen.IndexOf(s)).Zip(order.Skip(1).Select(s => seen.IndexOf(s)), (a, b) => a >= 0 && a < b).All(x => x), string.Join(" ", seen));

    [Fact]
    public void BlobAppearsAtTheHandInflatesBurstsAndParticlesFuseIntoTheFirstStar()
    {
        using var app = Start();
        var hand = new Vector2(700, 800);
        int seenBlob = 0;
        List<string> blob = new List<string>(), particles = new List<string>();
        Vector3 blobOnScreen = Vector3.zero;
        bool fist = false;
        float gluons = -1;
        // Up to 200 half-second steps (100 seconds), ending once any FirstGenStar is live.
        for (int i = 0, nuclei = 0; i < 200 && Actor<FirstGenStar>() == null; i++)
        {
            app.Wait(0.5f);
            var b = Actor<Blob>();
            // The blob's screen point is taken on the second step it is seen, not the first.
            if (b != null && ++seenBlob == 2) blobOnScreen = Camera.main.WorldToScreenPoint(b.transform.position);
            // The press at the hand's point is queued again until the blob has been seen twice.
            if (seenBlob < 2) Input.QueueHold(hand, 14);
            if (b != null) Track(blob, F(b, "mState"));
            var p = Actor<ElementaryParticle>();
            if (p != null) Track(particles, F(p, "mStatus"));
            // the gluons stay while the protons go on binding, before the nuclei form
            if (particles.LastOrDefault() == "Nuclei" && ++nuclei == 4) gluons = p.mParticleMat.GetFloat("_gluonAlpha");
            var tracker = Actor<MLTracker>();
            // The fist key is queued only once, the first time the tracker's active target is
            // Fist.
            if (!fist && tracker.activeTarget == MLTracker.DetectTarget.Fist) { Input.QueueKey(KeyCode.F, 10); fist = true; }
        }
        // The blob must appear within 40 pixels of the held point on each axis.
        Assert.InRange(blobOnScreen.x, hand.x - 40, hand.x + 40);
        Assert.InRange(blobOnScreen.y, hand.y - 40, hand.y + 40);
        Before(blob, "Speck", "Inflation", "Dissolve", "Final");
        Before(particles, "Dissolve", "RandomMove", "Quark", "Nuclei", "Atom", "Fuse");
        Assert.Equal(1f, gluons);
        Assert.NotNull(Actor<FirstGenStar>("FirstGenStar0"));
        // Ten seconds after the first star, no blob may remain.
        app.Wait(10);
        Assert.Null(Actor<Blob>());
        Assert.Empty(app.Errors);
    }

    // 128 vertices: a power of two whose square root is not whole
    static Mesh Points128() => new Mesh { vertices = Enumerable.Range(0, 128).Select(i => 0.5f * Random.onUnitSphere).ToArray() };

    [Fact]
    public void BlobOfAMeshWithAPowerOfTwoVerticesThatIsNoSquareAppearsAtTheHand()
    {
        using var app = Start();
        // The prefab's mesh is replaced before any blob is spawned, so the spawned blob uses the
        // 128-point mesh.
        Object.FindObjectOfType<ActorFactory>().blobPrefab.GetComponent<MeshFilter>().sharedMesh = Points128();
        // Presses again every half second, up to 60 times, until a blob exists.
        for (int i = 0; i < 60 && Actor<Blob>() == null; i++) { Input.QueueHold(new Vector2(700, 800), 14); app.Wait(0.5f); }
        app.Wait(2);
        Assert.Equal("Speck", F(Actor<Blob>(), "mState").ToString());
        Assert.Empty(app.Errors);
    }

    // The blob core (no scene of the host holds it) with its particle renderer: the reaction's proton phase.
    [Fact]
    public void BlobCoreOfAPowerOfTwoMeshStartsAndItsProtonsBindForThreeQuarkPeriodsBeforeTheNucleiForm()
    {
        // The app is not started here; the frames run without the onboarding or the story.
        using var app = new AppDriver();
        app.Wait(4);
        // Built by hand with children named ShadowPlane, ShadowCaster and Lightning, the last
        // holding a ParticleSystem.
        var go = new GameObject("BlobCore", typeof(MeshFilter), typeof(MeshRenderer));
        foreach (string child in new[] { "ShadowPlane", "ShadowCaster", "Lightning" }) new GameObject(child).transform.SetParent(go.transform, false);
        go.transform.Find("Lightning").gameObject.AddComponent<ParticleSystem>();
        go.GetComponent<MeshFilter>().sharedMesh = Points128();
        var blob = go.AddComponent<BlobCore>();
        // All three colour fields share one array of two default colours.
        blob.glowColor = blob.blobColor = blob.specColor = new Color[2];
        // The particle renderer is read from the blob core's private field after AddComponent.
        var particles = (FoundamentalParticle)F(blob, "mParticleRender");
        app.Wait(0.1f);
        blob.TriggerParticleReaction();
        particles.setReactionStage(1);
        app.Wait(1);
        // One second after stage 1, stage 2 starts; the phase is expected to be 1 one second later
        // and 2 another 1.5 seconds after that.
        particles.setReactionStage(2);
        app.Wait(1);
        Assert.Equal(1, F(particles, "mPhase"));
        app.Wait(1.5f);
        Assert.Equal(2, F(particles, "mPhase"));
        Assert.Empty(app.Errors);
    }

    [Fact]
    public void FirstStarGrowsAndReddensTheStarInViewCollapsesIntoASupernovaAndANebulaThatFades()
    {
        using var app = Play(Start(), 1);
        app.Wait(5);
        var star = Actor<FirstGenStar>("FirstGenStar0");
        var surface = star.GetComponent<HU_Star>();
        // Scale and colour are saved now so the next 8 seconds can be shown to change both.
        Vector3 scale = star.transform.localScale;
        Color color = surface._color;
        app.Wait(8);
        Assert.True(star.transform.localScale.x > scale.x);
        Assert.NotEqual(color, surface._color);

        // the next chapter spawns three stars; the phone turns to the one on the left before the collapse
        for (int i = 0; i < 120 && Actor<FirstGenStar>("FirstGenStar1") == null; i++) app.Wait(0.5f);
        Vector3 place = Actor<FirstGenStar>("FirstGenStar1").transform.position;
        // Turning the camera to that star puts it in view.
        Camera.main.transform.LookAt(place);
        List<string> stars = new List<string>(), nebula = new List<string>();
        Supernova nova = null;
        float bloom = 0;
        // Up to 240 half-second steps, until a supernova has been seen, the nebula has had a state
        // and no nebula is live.
        for (int i = 0; i < 240 && (nova == null || nebula.Count == 0 || Actor<Nebula>() != null); i++)
        {
            app.Wait(0.5f);
            nova = nova ?? Actor<Supernova>();
            // Keeps the highest bloom intensity seen on any step.
            bloom = Mathf.Max(bloom, Camera.main.GetComponent<Kino.Bloom>().intensity);
            // The comma-joined names of the live first-generation stars; an empty string last
            // means none were left.
            Track(stars, string.Join(",", ActorPool.actors.Where(a => a && a is FirstGenStar).Select(a => a.name)));
            if (Actor<Nebula>() is Nebula n) Track(nebula, F(n, "mStatus"));
        }
        // The supernova must appear exactly at the star the camera faced.
        Assert.Equal(place, nova.transform.position);
        Assert.Equal("", stars.Last());
        Assert.Contains(app.Log, l => l.Contains("[Vibration] waveform 30,30"));
        Assert.True(bloom > 1f);
        Before(nebula, "Hidden", "Normal", "Fadeout", "Dead", "Disappear");
        Assert.Null(Actor<Nebula>());
        Assert.Empty(app.Errors);
    }

    [Fact]
    public void BloomResetGoesBackToTheBloomsOwnSettingsAndTwoSupernovaeMorphEachAtItsOwnPace()
    {
        using var app = Start();
        var bloom = Camera.main.GetComponent<Kino.Bloom>();
        var chapter = new Chapter();
        chapter.Pause();
        // A paused chapter with one episode whose only event is ResetBloom with an empty
        // parameter.
        new Episode(new[] { new StringDict { mEvent = "ResetBloom", mParamater = "" } }, chapter).Trigger();
        app.Wait(3);
        Assert.InRange(bloom.thresholdGamma, 0.75f, 0.8f);
        Assert.Equal(2.5f, bloom.radius, 3);

        var factory = Object.FindObjectOfType<ActorFactory>();
        // Two supernovae spawned two seconds apart, in front of and behind the camera, so their
        // morphs start at different times.
        factory.spawnSupernova(Camera.main.transform.position + Vector3.forward);
        app.Wait(2);
        factory.spawnSupernova(Camera.main.transform.position - Vector3.forward);
        app.Wait(1);
        // One ratio per MorphHelper, read from its private material; different values show each
        // morph runs on its own clock.
        var ratios = Object.FindObjectsOfType<MorphHelper>().Select(m => ((Material)F(m, "mMat")).GetFloat("_ratio")).ToArray();
        Assert.Equal(2, ratios.Length);
        Assert.NotEqual(ratios[0], ratios[1]);
        Assert.Empty(app.Errors);
    }

    [Fact]
    public void SunFormsWithItsDiskPlanetsFormTheEarthIsZoomedAndThePinAtThePhonesPlaceIsTapped()
    {
        using var app = Play(Start(), 3);
        var cord = Object.FindObjectOfType<ArtefactCord>();
        // The phone's place is set before the chapter reads it.
        Input.location.lastData = new LocationInfo(48.8566f, 2.3522f);
        List<string> sun = new List<string>(), earth = new List<string>(), system = new List<string>();
        for (int i = 0; i < 200 && GameObject.Find("LocationTrigger(Clone)") == null; i++)
        {
            app.Wait(0.5f);
            if (Actor<SecondGenStar>() is SecondGenStar s) Track(sun, F(s, "mStatus"));
            if (Actor<SolarSystem>() is SolarSystem ss) { Track(system, F(ss, "mStatus")); Track(earth, F(ss.transform.Find("Earth").GetComponent<PlanetUtil>(), "mStatus")); }
        }
        Before(sun, "Hidden", "Born", "ProtoPlanetary", "FormPlanets");
        Before(earth, "Hidden", "ShowProto", "ShowPlanet");
        Before(system, "Hidden", "FormPlanets", "ZoomToEarth");
        Assert.Contains(app.Log, l => l.Contains("[Input.location] Start"));
        var pin = GameObject.Find("LocationTrigger(Clone)").transform;
        float lat = 48.8566f * Mathf.Deg2Rad, lon = -2.3522f * Mathf.Deg2Rad;
        // The expected pin point lies on the unit sphere from the latitude and the negated
        // longitude; latitude 0 and longitude 0 give (0, 0, -1). It must match the pin's local
        // position within 1e-4.
        Assert.True(Vector3.Distance(new Vector3(-Mathf.Sin(lon) * Mathf.Cos(lat), Mathf.Sin(lat), -Mathf.Cos(lon) * Mathf.Cos(lat)), pin.localPosition) < 1e-4f);

        // the cord shows the way while the Earth is behind the phone, the user a few steps aside, with the arrow at the
        // screen's edge along it, and hides when the Earth is in view
        for (int i = 0; i < 40 && (cord.target == null || cord.target.name != "Earth"); i++) app.Wait(0.5f);
        app.Wait(2);
        var (position, rotation) = (Camera.main.transform.position, Camera.main.transform.rotation);
        Camera.main.transform.position = new Vector3(3, 0.5f, -2);
        // Looking at 2p - t from camera position p turns the camera exactly away from the target
        // t, so the Earth is behind it.
        Camera.main.transform.LookAt(2 * Camera.main.transform.position - cord.target.position);
        app.Wait(1);
        Assert.True(cord.GetComponent<LineRenderer>().enabled);
        Assert.True(cord.arrowIndicator.gameObject.activeSelf);
        var (line, arrow) = (cord.GetComponent<LineRenderer>(), cord.arrowIndicator);
        // The line point nearest the arrow, leaving out the last point so that n + 1 is a valid
        // index.
        int n = Enumerable.Range(0, line.positionCount - 1).OrderBy(j => Vector3.Distance(line.GetPosition(j), arrow.position)).First();
        // The segment's direction on screen; the cast to Vector2 drops the depth.
        Vector3 along = (Vector2)(Camera.main.WorldToScreenPoint(line.GetPosition(n + 1)) - Camera.main.WorldToScreenPoint(line.GetPosition(n)));
        Vector3 tip = (Vector2)(Camera.main.WorldToScreenPoint(arrow.position + 0.01f * arrow.up) - Camera.main.WorldToScreenPoint(arrow.position));
        // The arrow must lie along the segment in either sense, within about 18 degrees, since
        // acos 0.95 is about 18.2.
        Assert.True(Mathf.Abs(Vector3.Dot(along.normalized, tip.normalized)) > 0.95f);
        (Camera.main.transform.position, Camera.main.transform.rotation) = (position, rotation);
        app.Wait(1);
        Assert.False(cord.GetComponent<LineRenderer>().enabled);

        // The tap must not have completed before the pin is tapped.
        Assert.DoesNotContain(app.Log, l => l.Contains("Event: WaitForTap completed"));
        Vector3 onScreen = Camera.main.WorldToScreenPoint(pin.position);
        app.Do("tap " + onScreen.x + " " + onScreen.y).Wait(1);
        Assert.Contains(app.Log, l => l.Contains("Event: WaitForTap completed"));
        Assert.Empty(app.Errors);
    }

    [Fact]
    public void WithoutLocationPermissionThePinGoesToTheDefaultPlace()
    {
        // Location permission is denied, and the chapter at index 4 is played.
        using var app = Play(Start(null, "location"), 4);
        for (int i = 0; i < 40 && GameObject.Find("LocationTrigger(Clone)") == null; i++) app.Wait(0.5f);
        var pin = GameObject.Find("LocationTrigger(Clone)").transform;
        // The default place goes through the same sphere formula as the phone's place.
        float lat = 46.2044f * Mathf.Deg2Rad, lon = -6.1432f * Mathf.Deg2Rad;
        Assert.True(Vector3.Distance(new Vector3(-Mathf.Sin(lon) * Mathf.Cos(lat), Mathf.Sin(lat), -Mathf.Cos(lon) * Mathf.Cos(lat)), pin.localPosition) < 1e-4f);
        Assert.DoesNotContain(app.Log, l => l.Contains("[Input.location] Start"));
        Assert.Empty(app.Errors);
    }

    [Fact]
    public void ARModeChosenInTheMenuIsKeptAndSetsTheBackgroundThatTheChapterEffectsChange()
    {
        string prefs;
        using (var app = Start())
        {
            // The second run reuses this preferences folder, so the AR mode chosen here must
            // survive it.
            prefs = app.Prefs;
            for (int i = 0; i < 60 && !app.Log.Any(l => l.Contains("Detecting hand")); i++) app.Wait(0.5f);
            var background = Camera.main.GetComponent<ARCoreBackgroundRenderer>();
            Object.FindObjectOfType<ViewController>().ChangeLocation(typeof(ViewMenu), 0);
            app.Wait(2).Do("click _buttonSpace");
            // ARMode is 0 after the space button; the second run expects 2 after the reality
            // button.
            Assert.Equal(0, ApplicationController.Instance.ARMode);
            Assert.Equal(ARCoreBackgroundRenderer.Mode.Space, background.m_BackgroundMode);
            app.Do("click _buttonReality");
            Assert.Equal(ARCoreBackgroundRenderer.Mode.ARBackground, background.m_BackgroundMode);
            Assert.Empty(app.Errors);
        }
        using (var app = Start(prefs))
        {
            Assert.Equal(2, ApplicationController.Instance.ARMode);
            // Errors logged during the boot are counted so that only later ones are checked at the
            // end.
            int bootErrors = app.Errors.Count();
            Play(app, 3).Wait(1);
            var background = Camera.main.GetComponent<ARCoreBackgroundRenderer>();
            Assert.Equal(ARCoreBackgroundRenderer.Mode.ARBackground, background.m_BackgroundMode);
            Assert.Equal(ARCoreBackgroundRenderer.Effect.CMB, background.m_EffectType);
            for (int i = 0; i < 120 && !app.Log.Any(l => l.Contains("Event: FadeToDark completed")); i++) app.Wait(0.5f);
            // After the fade to dark, the dark target is opaque black.
            Assert.Equal(new Vector4(0, 0, 0, 1), (Vector4)F(background, "_darkTarget"));
            Assert.Empty(app.Errors.Skip(bootErrors));
        }
    }
}
