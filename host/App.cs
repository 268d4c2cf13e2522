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
        foreach (string d in denied) SetPermission(d, false);
        Scenes.Register();
        Scenes.BuildBoot();
    }

    // The phone's answer for a permission, as its user sets it.
    static void SetPermission(string name, bool granted)
    {
        if (name == "gallery") NativeGallery.permissionGranted = granted;
        else if (Permissions.TryGetValue(name, out string p))
        {
            if (granted) AndroidJavaObject.DeniedPermissions.Remove(p); else AndroidJavaObject.DeniedPermissions.Add(p);
            if (name == "location") Input.location.isEnabledByUser = granted;
        }
        else Console.WriteLine("[host] unknown permission " + name);
    }

    public static void Wait(float seconds)
    {
        for (int i = 0, n = Mathf.RoundToInt(seconds / FrameTime); i < n; i++) Player.Step(FrameTime);
    }

    // Runs one command line; false when the app should end.
    public static bool Command(string line, TextWriter output)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        switch (words[0])
        {
            case "wait": Wait(Number(words[1])); break;
            case "click": if (!Pointer(words, 2, EventSystem.Click)) output.WriteLine("[host] nothing to click: " + words[1]); Wait(FrameTime); break;
            case "tap": Input.QueueTap(new Vector2(Number(words[1]), Number(words[2]))); Wait(2 * FrameTime); break;
            case "key": Input.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); Wait(FrameTime); break;
            case "drag": if (!Pointer(words, 4, go => EventSystem.Drag(go, new Vector2(Number(words[2]), Number(words[3]))))) output.WriteLine("[host] nothing to drag: " + words[1]); Wait(FrameTime); break;
            // the user changes a permission in the phone's settings, then comes back to the app
            case "grant": case "revoke": SetPermission(words[1], words[0] == "grant"); Player.Focus(true); Wait(FrameTime); break;
            case "screen": output.Write(Screen()); break;
            case "quit": return false;
            default: output.WriteLine("[host] unknown command: " + words[0]); break;
        }
        if (Application.quitRequested)
        {
            output.WriteLine("[host] the app closed");
            return false;
        }
        return true;
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Delivers to the N-th object of that name (word nAt) that a pointer reaches, in the order `screen` lists them;
    // when N is left out, to the last one that takes it.
    static bool Pointer(string[] words, int nAt, Func<GameObject, bool> deliver)
    {
        var shown = Views(UnityEngine.Object.FindObjectOfType<ViewController>()).Cast<Component>().Concat(UnityEngine.Object.FindObjectsOfType<LabelFactory>())
            .SelectMany(v => v.GetComponentsInChildren<Transform>())
            .Where(t => t.name == words[1] && EventSystem.Reachable(t)).Select(t => t.gameObject).ToList();
        if (words.Length <= nAt) return Enumerable.Reverse(shown).Any(deliver);
        int n = int.Parse(words[nAt]);
        return n >= 1 && n <= shown.Count && deliver(shown[n - 1]);
    }

    // The open views: the location, then the overlays.
    static List<AbstractView> Views(ViewController controller)
    {
        var views = new List<AbstractView>();
        if (controller?.currentLocation != null) views.Add(controller.currentLocation);
        if (controller != null) views.AddRange(controller.overlays);
        return views;
    }

    // The open views, with the texts and buttons they show.
    public static string Screen()
    {
        var controller = UnityEngine.Object.FindObjectOfType<ViewController>();
        var text = new System.Text.StringBuilder();
        if (controller == null) return "no views\n";
        foreach (AbstractView view in Views(controller))
        {
            text.AppendLine((view == controller.currentLocation ? "location " : "overlay ") + view.GetType().Name);
            foreach (Component c in view.GetComponentsInChildren<Component>())
            {
                if (EventSystem.Clipped(c.transform)) continue;
                if (c is Button b && b.IsInteractable()) text.AppendLine("  button " + b.name);
                if (c is TimelineRenderer r) text.AppendLine("  chapter bar: " + string.Join(" ", r.GetComponentsInChildren<RawImage>().Select(i => i.name)));
                string shown = c is TMP_Text t ? t.text : c is Text u ? u.text : null;
                if (!string.IsNullOrEmpty(shown)) text.AppendLine("  " + c.name + ": " + shown.Replace("\n", " / "));
            }
        }
        // The AR labels and hotspots over the camera view, while shown (on the screen, not scaled to zero or faded out).
        foreach (LabelFactory f in UnityEngine.Object.FindObjectsOfType<LabelFactory>())
            foreach (TMP_Text t in f.GetComponentsInChildren<TMP_Text>())
                if (t.transform.lossyScale.x != 0 && (t.GetComponentInParent<CanvasGroup>()?.alpha ?? 1) > 0
                    && ((RectTransform)f.transform).rect.Contains(t.transform.position - f.transform.position)) text.AppendLine("AR label " + t.text);
        return text.ToString();
    }
}
