// The interaction and label prefabs: what ViewInteraction, ViewLabel and LabelFactory instantiate.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UView;

public static partial class Scenes
{
    static void InteractionViews(ViewController views, ViewEventResponder responder)
    {
        // AR labels: a screen-sized canvas under the UI, with the label and hotspot prefabs.
        var label = IxLabel("ARLabel", true);
        var factory = IxPart(responder.transform, "ARLabels", true, typeof(Canvas)).AddComponent<LabelFactory>();
        ((RectTransform)factory.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        var hotspot = IxPart(prefabs.transform, "Hotspot", true);
        IxTopLeft(hotspot);
        IxPart(IxPart(hotspot.transform, "Button", true, typeof(Image), typeof(Button)).transform, "TextMeshPro Text", true, typeof(TextMeshProUGUI));
        factory.labelPrefab = label;
        factory.hotspotPrefab = hotspot.AddComponent<HotspotHelper>();
        Set(responder, "_labels", factory);

        // Tap labels: a prefab a phase, with its own camera and the label prefabs it fills.
        var triple = IxLabel("ARLabelTriple", false);
        Set(ViewPrefab<ViewLabel>(views), new[] { "_quarkLabel", "_protonLabel", "_nucleiLabel", "_atomLabel", "_starLabel" }
            .Zip(new[] { typeof(LabelQuark), typeof(LabelProton), typeof(LabelNuclei), typeof(LabelAtom), typeof(LabelSecondGenStar) },
                (field, type) => (field, (object)IxDevice(type, (d, go) => Set(d, ("_singleLabel", label), ("_tripleLabel", triple)))))
            .ToArray());

        // Tap interactions: particle groups with their forming animation, the star's ring, the Earth's icon.
        Set(ViewPrefab<ViewInteraction>(views),
            ("_protonAnimation", IxParticles(typeof(InteractionQuark), "ProtonNeutronForming", 6f, 5, 6)),
            ("_atomAnimation", IxParticles(typeof(InteractionAtom), "AtomForming", 8f, 2, 8)),
            ("_starInteraction", IxDevice(typeof(InteractionStar), (d, go) =>
            {
                var ring = IxPart(go.transform, "Ring", false, typeof(LineRenderer)).AddComponent<InteractionRing>();
                Set(ring, ("_camera", ((BaseInteraction)d).interactionCamera.transform), ("_dotPrefab", IxPart(prefabs.transform, "Dot", false).AddComponent<InteractionDot>()));
                Set(d, "_interactionRing", ring);
            })),
            ("_cameraInteraction", IxDevice(typeof(InteractionCamera), (d, go) => { })));

        var prompt = ViewPrefab<ViewHandPrompt>(views);
        Set(prompt, "_animation", prompt.GetComponent<ViewAnimationController>());
    }

    // A device prefab (an interaction or a tap label) with its camera and, for an interaction, the tap icon.
    static Component IxDevice(Type type, Action<Component, GameObject> setup)
    {
        var go = IxPart(prefabs.transform, type.Name, false);
        var camera = IxPart(go.transform, "Camera", false, typeof(Camera)).GetComponent<Camera>();
        var device = go.AddComponent(type);
        Set(device, "_camera", camera);
        if (device is BaseInteraction)
        {
            var icon = IxPart(go.transform, "Icon", false).AddComponent<InteractionIcon>();
            Set(icon, ("_camera", camera.transform), ("_targetDistance", 0.4f), ("_scaleAtDistance", 0.01f), ("_radius", 0.1f));
            Set(device, "_icon", icon.gameObject);
            if (device is InteractionStar || device is InteractionCamera) Set(device, "_interactionIcon", icon);
        }
        setup(device, go);
        return device;
    }

    // A particle interaction: its forming animation, the group centres and the particles around them.
    static Component IxParticles(Type type, string clip, float length, int groups, int particles)
    {
        return IxDevice(type, (d, go) =>
        {
            go.AddComponent<Animation>().clip = new AnimationClip { name = clip, length = length };
            Set(d, ("_centroids", IxPoints(go, "Centroid", groups, 0.05f)), ("_positions", IxPoints(go, "Position", particles, 0.12f)));
        });
    }

    static Transform[] IxPoints(GameObject parent, string name, int count, float radius)
    {
        return Enumerable.Range(0, count).Select(i =>
        {
            var t = IxPart(parent.transform, name + i, false).transform;
            t.localPosition = new Vector3(radius * Mathf.Cos(i), radius * Mathf.Sin(i), 0.3f);
            return t;
        }).ToArray();
    }

    // An AR label prefab: its text, and the diagonal line to its target.
    static LabelHelper IxLabel(string name, bool line)
    {
        var go = IxPart(prefabs.transform, name, true, typeof(CanvasGroup));
        IxTopLeft(go);
        IxPart(go.transform, "LabelText", true, typeof(TextMeshProUGUI));
        if (line) IxPart(go.transform, "DiagonalLine", true, typeof(Image));
        return go.AddComponent<LabelHelper>();
    }

    // Anchored at the canvas's top left corner, where the label and hotspot helpers count their screen positions from.
    static void IxTopLeft(GameObject go) => ((RectTransform)go.transform).anchorMin = ((RectTransform)go.transform).anchorMax = new Vector2(0, 1);

    static GameObject IxPart(Transform parent, string name, bool ui, params Type[] components)
    {
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }
}
