// The host's part of Unity: the folders, the phone's answers, the scenes, the frames and the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UView;

public static class App
{
    public const float FrameTime = 1f / 30f;

    static readonly Dictionary<string, string> Permissions = new Dictionary<string, string>
    {
        { "camera", "android.permission.CAMERA" },
        { "location", "android.permission.ACCESS_COARSE_LOCATION" },
    };

    // Sets the data and preferences folders and the phone's answers, then builds the boot scene.
    public static void Start(string preferencesFolder, IEnumerable<string> denied)
    {
        Player.Reset();
        NativeGallery.permissionGranted = true;
        Directory.CreateDirectory(preferencesFolder);
        Application.persistentDataPath = Path.GetFullPath(preferencesFolder);
        foreach (string d in denied)
        {
            if (d == "gallery") NativeGallery.permissionGranted = false;
            else if (Permissions.TryGetValue(d, out string p)) { AndroidJavaObject.DeniedPermissions.Add(p); if (d == "location") Input.location.isEnabledByUser = false; }
            else Console.WriteLine("[host] unknown permission " + d);
        }
        Scenes.Register();
        Scenes.BuildBoot();
    }

    public static void Wait(float seconds)
    {
        for (int i = 0, n = Mathf.RoundToInt(seconds / FrameTime); i < n; i++) Player.Step(FrameTime);
    }

    // Runs one command line; false when the app should end.
    public static bool Command(string line, TextWriter output)
    {
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        switch (w[0])
        {
            case "wait": Wait(Number(w[1])); break;
            case "click": if (!EventSystem.Click(w[1])) output.WriteLine("[host] nothing to click: " + w[1]); Wait(FrameTime); break;
            case "tap": Input.QueueTap(new Vector2(Number(w[1]), Number(w[2]))); Wait(2 * FrameTime); break;
            case "key": Input.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); Wait(FrameTime); break;
            case "drag": if (!EventSystem.Drag(w[1], new Vector2(Number(w[2]), Number(w[3])))) output.WriteLine("[host] nothing to drag: " + w[1]); Wait(FrameTime); break;
            case "screen": output.Write(Screen()); break;
            case "quit": return false;
            default: output.WriteLine("[host] unknown command: " + w[0]); break;
        }
        if (Application.quitRequested)
        {
            output.WriteLine("[host] the app closed");
            return false;
        }
        return true;
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // The open views, with the texts and buttons they show.
    public static string Screen()
    {
        var controller = UnityEngine.Object.FindObjectOfType<ViewController>();
        var text = new System.Text.StringBuilder();
        if (controller == null) return "no views\n";
        var views = new List<AbstractView>();
        if (controller.currentLocation != null) views.Add(controller.currentLocation);
        views.AddRange(controller.overlays);
        foreach (AbstractView view in views)
        {
            text.AppendLine((view == controller.currentLocation ? "location " : "overlay ") + view.GetType().Name);
            foreach (Component c in view.GetComponentsInChildren<Component>())
            {
                if (Clipped(c.transform)) continue;
                if (c is Button b && b.IsInteractable()) text.AppendLine("  button " + b.name);
                if (c is TimelineRenderer r) text.AppendLine("  chapter bar: " + string.Join(" ", r.GetComponentsInChildren<RawImage>().Select(i => i.name)));
                string shown = c is TMP_Text t ? t.text : c is Text u ? u.text : null;
                if (!string.IsNullOrEmpty(shown)) text.AppendLine("  " + c.name + ": " + shown.Replace("\n", " / "));
            }
        }
        // The AR labels and hotspots over the camera view, while shown (not scaled to zero or faded out).
        foreach (TMP_Text t in UnityEngine.Object.FindObjectsOfType<LabelFactory>().SelectMany(f => f.GetComponentsInChildren<TMP_Text>()))
            if (t.transform.lossyScale.x != 0 && (t.GetComponentInParent<CanvasGroup>()?.alpha ?? 1) > 0) text.AppendLine("AR label " + t.text);
        return text.ToString();
    }

    // Outside the rect of a RectMask2D above it (e.g. the cards beside the current one in a scroll).
    static bool Clipped(Transform t)
    {
        for (Transform p = t.parent; p != null; p = p.parent)
        {
            Vector3 d = t.position - p.position;
            if (p.GetComponent<RectMask2D>() != null && !((RectTransform)p).rect.Contains(new Vector2(d.x, d.y))) return true;
        }
        return false;
    }
}
