// The scene "fullTimeline": the timeline, the AR camera and background, the actor factory and pool with the
// prefabs of the story's actors (blob, stars, supernova, nebula, solar system with the Earth and its pin), the guide cord.
using System;
using GoogleARCore;
using UnityEngine;
using UnityEngine.UI;
using UView;

public static partial class Scenes
{
    // The story's scene, loaded by the bootstrap once the bundles are in.
    public static void BuildTimeline()
    {
        // The timeline lives on its own root object, outside the AR camera and the factory.
        new GameObject("Timeline").AddComponent<Timeline>();

        // the boot camera becomes the AR camera: under the ARCore device, with the background, the hand detector and the bloom
        var cam = Camera.main.gameObject;
        // The boot camera is reparented under the session object keeping its local position, so it
        // now moves with the device.
        var device = new GameObject("ARCore Device");
        device.AddComponent<ARCoreSession>();
        cam.transform.SetParent(device.transform, false);
        cam.AddComponent<YoloProcessor>();
        cam.AddComponent<Kino.Bloom>();
        cam.AddComponent<ARCoreBackgroundRenderer>();

        // With n = 7 the mesh has 8 × 8 = 64 vertices and 6 × 7 × 7 = 294 triangle indices; the
        // same mesh is shared by the blob, the supernova morph and this registered object.
        Mesh sphere = Sphere(7);
        var sphereObject = Node(prefabs.transform, "SphereMesh", typeof(MeshFilter));
        sphereObject.GetComponent<MeshFilter>().sharedMesh = sphere;
        // The holder object is registered under "Mesh/SphereMesh", so code loading that path from
        // Resources gets this object.
        Resources.Register("Mesh/SphereMesh", sphereObject);

        var factoryObject = new GameObject("ActorFactory");
        // Pool and factory are added while the object is inactive, so their Awake runs only at
        // SetActive(true), once every prefab field below is set.
        factoryObject.SetActive(false);
        factoryObject.AddComponent<ActorPool>();
        var factory = factoryObject.AddComponent<ActorFactory>();
        factory.colorScheme = Resources.Load<ColorScheme>("ColorScheme");
        factory.blobPrefab = BlobPrefab(sphere);
        factory.firstGenStarPrefab = FirstGenStarPrefab();
        factory.secondGenStarPrefab = SecondGenStarPrefab();
        factory.supernovaPrefab = SupernovaPrefab(sphere);
        factory.nebulaPrefab = NebulaPrefab();
        factory.solarSystemPrefab = SolarSystemPrefab();
        factoryObject.SetActive(true);

        // the guide cord towards an off-screen target; it listens from its Start, then hides until enabled
        var cord = new GameObject("ArtefactCord");
        // The cord starts inactive so its fields can be set before it wakes; activating it runs
        // Awake and OnEnable at once, while Start follows later before its first Update.
        cord.SetActive(false);
        var arrow = Node(cord.transform, "Arrow", typeof(MeshRenderer));
        arrow.transform.localScale = 0.05f * Vector3.one;
        var artefactCord = cord.AddComponent<ArtefactCord>();
        Set(artefactCord, ("targetCamera", Camera.main), ("arrowIndicator", arrow.transform));
        cord.SetActive(true);
        Set(artefactCord, ("target", null), ("targetCollider", null)); // empty in the scene, as its Update expects

        ARModeButtons();
    }

    // The AR mode choice (space, mix, AR) on the menu page.
    static void ARModeButtons()
    {
        // Without a ViewController the scene gets no mode selector, and nothing else here changes.
        var views = UnityEngine.Object.FindObjectOfType<ViewController>();
        if (views == null) return;
        var menu = ViewPrefab<ViewMenu>(views).transform;
        var selector = Node(menu, "ARModeSelector", typeof(RectTransform));
        var fields = new System.Collections.Generic.List<(string, object)>();
        // Each mode adds two fields, for "Space" _buttonSpace with a Button and _animationSpace
        // with an Image, so the selector receives six objects and the click sound.
        foreach (string mode in new[] { "Space", "Auto", "Reality" })
        {
            fields.Add(("_button" + mode, Node(selector.transform, "_button" + mode, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>()));
            fields.Add(("_animation" + mode, Node(selector.transform, "_animation" + mode, typeof(RectTransform), typeof(Image)).GetComponent<Image>()));
        }
        fields.Add(("_audio", new AudioLibraryReference { library = Resources.Load<AudioLibrary>("AudioLibrary"), key = "click" }));
        Set(selector.AddComponent<ARModeSelector>(), fields.ToArray());
    }

    static Actor BlobPrefab(Mesh sphere)
    {
        var blob = Node(prefabs.transform, "Blob", typeof(MeshFilter), typeof(MeshRenderer));
        blob.GetComponent<MeshFilter>().sharedMesh = sphere;
        Node(blob.transform, "Glow", typeof(MeshRenderer));
        Node(blob.transform, "ShadowPlane");
        Node(blob.transform, "ShadowCaster");
        // The lightning particles start inactive, so the blob must switch them on itself.
        Node(blob.transform, "Lightning", typeof(ParticleSystem)).SetActive(false);
        var b = blob.AddComponent<Blob>();
        // The three colour arrays each hold three entries, all left at the default Color with
        // every channel zero.
        b.glowColor = new Color[3]; b.blobColor = new Color[3]; b.specColor = new Color[3];
        return b;
    }

    static Actor FirstGenStarPrefab()
    {
        var star = Star("FirstGenStar", 0.01f);
        var s = star.AddComponent<FirstGenStar>();
        s.cloudStartColor = new Color(1f, 0.55f, 0.2f, 1f);
        s.ExpandCurve = AnimationCurve.Linear(0, 0, 1, 1);
        // The explode curve starts at 1, swells to 1.15 at 0.6 and falls to 0 at 1.
        s.ExplodeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.6f, 1.15f), new Keyframe(1, 0));
        return s;
    }

    static Actor SecondGenStarPrefab()
    {
        var star = Star("SecondGenStar", 2f);
        // The flare is its own prefab under the prefabs object, not a child of the star, and the
        // star keeps it as lensPrefab; its fade rises from 0 to 1 by 0.3, then falls back to 0 by
        // 1.
        var flare = Node(prefabs.transform, "SunFlare", typeof(LensFlare));
        flare.AddComponent<LensFlareHelper>().fadeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.3f, 1), new Keyframe(1, 0));
        var s = star.AddComponent<SecondGenStar>();
        s.lensPrefab = flare;
        return s;
    }

    // A star: hidden surface (HU_Star), flare, collider, the cloud it forms in and its corona particles.
    static GameObject Star(string name, float scale)
    {
        // Both stars share this build, differing only in name and scale, 0.01 for the first
        // generation and 2 for the second.
        var star = Node(prefabs.transform, name, typeof(MeshRenderer), typeof(LensFlare), typeof(HU_Star), typeof(SphereCollider));
        star.transform.localScale = scale * Vector3.one;
        star.GetComponent<MeshRenderer>().enabled = false;
        // The collider is enabled for every star except the one named "FirstGenStar".
        star.GetComponent<SphereCollider>().enabled = name != "FirstGenStar";
        Renderer(Node(star.transform, "Cloud", typeof(MeshRenderer)), "_starColor", new Color(0.9f, 0.4f, 0.3f, 1f));
        Node(star.transform, "Corona", typeof(ParticleSystem), typeof(ScaleParticles));
        return star;
    }

    static Actor SupernovaPrefab(Mesh sphere)
    {
        var nova = Node(prefabs.transform, "Supernova");
        nova.transform.localScale = 0.5f * Vector3.one;
        Node(nova.transform, "Shockwave", typeof(ParticleSystem));
        Renderer(Node(nova.transform, "StarCluster_SoftStars", typeof(MeshRenderer)), "_Size_Multiplier", 0f);
        var morph = Node(nova.transform, "Morph").AddComponent<MorphHelper>();
        // Start and end mesh are the same sphere, so the morph goes from one shape to an identical
        // one.
        morph.startMesh = sphere; morph.endMesh = sphere;
        morph.lifetimeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        return nova.AddComponent<Supernova>();
    }

    static Actor NebulaPrefab()
    {
        var nebula = Node(prefabs.transform, "Nebula");
        nebula.transform.localScale = 3f * Vector3.one;
        // Node splits these paths on '/', so "StarCluster_ViolentSpace" is made by the first call
        // and found again by the second, which puts both children under one parent.
        Renderer(Node(nebula.transform, "StarCluster_ViolentSpace/StarCluster_Wires_02", typeof(MeshRenderer)), "_Color_Multiplier", 0.6f);
        Renderer(Node(nebula.transform, "StarCluster_ViolentSpace/StarCluster_Field_03", typeof(MeshRenderer)), "_Color_Multiplier", 0.8f);
        Renderer(Node(nebula.transform, "StarCluster_GoldNebulae/StarCluster_Field_01", typeof(MeshRenderer)), "_Color_Multiplier", 1.2f);
        Renderer(Node(nebula.transform, "StarCluster_RegularStars", typeof(MeshRenderer)), "_Color_Multiplier", 1f);
        return nebula.AddComponent<Nebula>();
    }

    // The planets around the Sun (at most 8: the Sun's disk follows 8 planets); the Earth carries the pin helper and the Moon.
    static Actor SolarSystemPrefab()
    {
        var system = Node(prefabs.transform, "SolarSystem");
        system.transform.localScale = 0.1f * Vector3.one;
        // One proto-planet object is shared by every planet's PlanetUtil, while the pin goes to
        // the solar system.
        var proto = Node(prefabs.transform, "ProtoPlanet", typeof(MeshRenderer));
        var pin = Node(prefabs.transform, "LocationTrigger", typeof(MeshRenderer), typeof(SphereCollider));
        string[] names = { "Mercury", "Venus", "Earth", "Mars", "Jupiter", "Saturn", "Uranus", "Neptune" };
        float[] sizes = { 0.04f, 0.09f, 0.1f, 0.05f, 0.3f, 0.25f, 0.16f, 0.15f };
        for (int i = 0; i < names.Length; i++)
        {
            var planet = Node(system.transform, names[i], typeof(MeshRenderer), typeof(SphereCollider));
            // For i = 2 (Earth), angle = 1.6 rad and distance = 1.7, giving a local position of
            // about (-0.05, 0, 1.70); the planets lie in one plane, each 0.6 further out than the
            // one before.
            float angle = 0.8f * i, distance = 0.5f + 0.6f * i;
            planet.transform.localPosition = distance * new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));
            planet.transform.localScale = sizes[i] * Vector3.one;
            // Red rises and blue falls by 1/16 per planet, so Earth (i = 2) gets (0.625, 0.7,
            // 0.775).
            Renderer(planet, "_Color", new Color(0.5f + i / 16f, 0.7f, 0.9f - i / 16f, 1f));
            if (names[i] == "Saturn") Renderer(Node(planet.transform, "RingMain", typeof(MeshRenderer)), "_Color", new Color(0.8f, 0.7f, 0.5f, 1f));
            if (names[i] == "Earth")
            {
                // The Moon sits 2 units out in the Earth's own space, where the Earth's 0.1 scale
                // applies.
                Renderer(Node(planet.transform, "Moon", typeof(MeshRenderer)), "_Color", new Color(0.5f, 0.5f, 0.5f, 1f)).transform.localPosition = new Vector3(2f, 0, 0);
                var helper = planet.AddComponent<PinHelper>();
                Set(helper, "_circle", Node(planet.transform, "Circle", typeof(MeshRenderer)));
                // The pin helper starts disabled, so its circle child stays idle until the helper
                // is enabled.
                helper.enabled = false;
            }
            planet.AddComponent<PlanetUtil>().protoPrefab = proto;
        }
        Node(system.transform, "SunLight").AddComponent<LightDirection>();
        var s = system.AddComponent<SolarSystem>();
        s.pinPrefab = pin;
        return s;
    }

    // A GameObject at a path under a parent (the path's missing objects are made), with the given components.
    static GameObject Node(Transform parent, string path, params Type[] components)
    {
        // Each path level is looked up with Find and only made when missing, so repeated calls
        // reuse objects; with a null parent the first level is made at the root of the scene.
        GameObject go = null;
        foreach (string name in path.Split('/'))
        {
            Transform child = parent != null ? parent.Find(name) : null;
            // A newly made level gets a RectTransform only when RectTransform is among the
            // components, and then every level made along the path gets one.
            go = child != null ? child.gameObject : new GameObject(name, Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new[] { typeof(RectTransform) } : new Type[0]);
            if (child == null && parent != null) go.transform.SetParent(parent, false);
            parent = go.transform;
        }
        // The components go only on the last level, and any component the object already has is
        // skipped, so calling Node again on an existing path adds nothing twice.
        foreach (Type t in components) if (go.GetComponent(t) == null) go.AddComponent(t);
        return go;
    }

    // Gives the object's renderer a material with a starting value, as the art would.
    static GameObject Renderer(GameObject go, string property, object value)
    {
        // Each call makes a separate material named after the object, so no two renderers share
        // one.
        var material = new Material { name = go.name };
        // A value that is not a Color is unboxed as float, so it must be passed as a float; a
        // boxed double or int would throw InvalidCastException.
        if (value is Color c) material.SetColor(property, c); else material.SetFloat(property, (float)value);
        go.GetComponent<MeshRenderer>().sharedMaterial = material;
        return go;
    }

    // A UV sphere of radius 0.5 with (n+1)^2 vertices.
    static Mesh Sphere(int n)
    {
        var vertices = new Vector3[(n + 1) * (n + 1)];
        var uv = new Vector2[vertices.Length];
        var triangles = new int[6 * n * n];
        for (int y = 0, k = 0; y <= n; y++)
            for (int x = 0; x <= n; x++, k++)
            {
                // Latitude runs from 0 to π over the rows and longitude from 0 to 2π over the
                // columns, so the first and last column of each row coincide in position but keep
                // different u coordinates.
                float lat = Mathf.PI * y / n, lon = 2 * Mathf.PI * x / n;
                vertices[k] = 0.5f * new Vector3(Mathf.Sin(lat) * Mathf.Cos(lon), Mathf.Cos(lat), Mathf.Sin(lat) * Mathf.Sin(lon));
                uv[k] = new Vector2((float)x / n, (float)y / n);
            }
        for (int y = 0, t = 0; y < n; y++)
            for (int x = 0; x < n; x++, t += 6)
            {
                // a is the vertex at column x of row y, and b is the vertex directly below it in
                // the next row, since each row holds n + 1 vertices.
                int a = y * (n + 1) + x, b = a + n + 1;
                // Each grid cell is split into two triangles, (a, a+1, b) and (a+1, b+1, b), which
                // fill 6 indices per cell.
                triangles[t] = a; triangles[t + 1] = a + 1; triangles[t + 2] = b;
                triangles[t + 3] = a + 1; triangles[t + 4] = b + 1; triangles[t + 5] = b;
            }
        return new Mesh { name = "Sphere", vertices = vertices, uv = uv, triangles = triangles };
    }
}
