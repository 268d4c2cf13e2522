// The scene settings of the loading, logo, onboarding, permission and welcome-back views.
using UnityEngine;
using UnityEngine.UI;
using UView;

public static partial class Scenes
{
    static void OnboardingViews(ViewController views)
    {
        var logo = ViewPrefab<ViewLogo>(views);
        Set(logo, ("_animationLogo", logo.GetComponent<ViewAnimationController>()));

        var onboarding = ViewPrefab<ViewOnBoarding>(views);
        Set(onboarding, ("_buttonPrev", PageButton(onboarding, "_buttonPrev")), ("_buttonNext", PageButton(onboarding, "_buttonNext")),
            ("_scroll", StageScroll(onboarding)), ("_prefabDot", Dot()),
            ("_timelineScrollAudio", new AudioLibraryReference { library = Resources.Load<AudioLibrary>("AudioLibrary"), key = "scroll" }),
            ("_stages", new[] { Stage("onboarding_welcome"), Stage("onboarding_headphones"), Stage("onboarding_space"), Stage("onboarding_subtitles", true) }),
            ("_stageCamera", Stage("onboarding_camera_denied")));

        Texts(ViewPrefab<ViewPermission>(views), "_textMessage", "permission_body");
        Texts(ViewPrefab<ViewWelcomeBack>(views), "_textTitle", "welcome_back_title");
    }

    // A page of the onboarding or help scroll: its text key and blank icons.
    public static OnboardingStage Stage(string text, bool showButtons = false) =>
        new OnboardingStage { text = text, icon = new Sprite { name = text }, iconLines = new Sprite { name = text + "_lines" }, showButtons = showButtons };

    // A page button (Prev/Next) that the view enables through its DisableButton.
    public static Button PageButton(Component view, string name)
    {
        var go = Child(view.gameObject, name);
        go.AddComponent<DisableButton>();
        return go.GetComponent<Button>();
    }

    // The paged scroll of a view (masked to its page), with its content and the panel prefab it fills with stages.
    public static OnboardingHorizontalScroll StageScroll(Component view)
    {
        var go = Child(view.gameObject, "_scroll");
        go.AddComponent<RectMask2D>();
        var content = Child(go, "_content");
        ((RectTransform)go.transform).sizeDelta = ((RectTransform)content.transform).sizeDelta = new Vector2(Screen.width, 1200);

        var panel = new GameObject("Panel", typeof(RectTransform));
        panel.transform.SetParent(prefabs.transform, false);
        var buttons = Child(panel, "_buttonContainer");
        var component = panel.AddComponent<ComponentOnboardingPanel>();
        Set(component, ("_buttonContainer", buttons), ("_buttonYes", Child(buttons, "_buttonYes").AddComponent<Button>()), ("_buttonNo", Child(buttons, "_buttonNo").AddComponent<Button>()));

        var scroll = go.AddComponent<OnboardingHorizontalScroll>();
        Set(scroll, ("_content", content.transform), ("_viewport", go.transform), ("_prefab", component));
        return scroll;
    }

    // A page dot, sampled by the view along the scroll.
    static ViewAnimationController Dot()
    {
        var dot = new GameObject("Dot", typeof(RectTransform));
        dot.transform.SetParent(prefabs.transform, false);
        return dot.AddComponent<ViewAnimationController>();
    }
}
