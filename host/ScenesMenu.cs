// The scene settings of the menu and its pages, and of the sound, voice-over and analytics controllers.
using System.Linq;
using Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UView;

public static partial class Scenes
{
    /// <summary>
    /// The order of these codes drives Texts, which makes one copy of a text per entry, and the
    /// flag list; adding a code adds a copy of every Texts-built text and a flag sprite path for
    /// it.
    /// </summary>
    static readonly string[] Languages = { "en", "fr", "de", "it" };

    /// <summary>
    /// Each page is built on its view prefab the same way: a child named after each serialized
    /// field is created, then Set stores the new component in that field.
    /// </summary>
    static void MenuViews(ViewController views, GameObject controllers)
    {
        var menu = ViewPrefab<ViewMenu>(views);
        Buttons(menu, "_buttonStarSelfie", "_buttonSubtitles", "_buttonTranscripts", "_buttonLanguages", "_buttonAbout", "_buttonHelp", "_buttonBack");
        // The sound toggle is built by UIButton, so it gets a click sound, and the field receives
        // the ToggleButton added beside the Button rather than the Button itself.
        Set(menu, "_toggleSound", UIButton(menu, "_toggleSound").gameObject.AddComponent<ToggleButton>());
        Texts(menu, "_textTitle", "menu_title");

        var subtitles = ViewPrefab<ViewSubtitles>(views);
        Buttons(subtitles, "_buttonBack", "_buttonOn", "_buttonOff");
        Texts(subtitles, "_textTitle", "subtitles_title");

        var transcripts = ViewPrefab<ViewTranscripts>(views);
        Buttons(transcripts, "_buttonBack");
        Texts(transcripts, "_textTitle", "transcripts_title");
        // The chapter prefab hangs under the prefabs object, so it is kept out of the views and is
        // only ever instantiated by the transcripts view.
        var chapter = new GameObject("ComponentTranscriptChapter", typeof(RectTransform));
        chapter.transform.SetParent(prefabs.transform, false);
        var component = chapter.AddComponent<ComponentTranscriptChapter>();
        // Each of the three text fields gets its own child of the same name, holding a
        // TextMeshProUGUI.
        foreach (string f in new[] { "_textChapterIndex", "_textChapterTitle", "_textChapterBody" }) Set(component, f, Child(chapter, f).AddComponent<TextMeshProUGUI>());
        Set(transcripts, "_prefabChapter", component);

        var language = ViewPrefab<ViewLanguage>(views);
        Buttons(language, "_buttonBack", "_buttonEnglish", "_buttonFrench", "_buttonGerman", "_buttonItalian");
        Texts(language, "_textTitle", "language_title");
        var flag = Child(language.gameObject, "_imageFlag").AddComponent<LocalisedSprite>();
        // Builds the sprite list by hand, for "fr" an entry
        // {"sprite":"Sprites/Flag_fr","language":"fr"}, and FromJsonOverwrite fills the
        // component's serialized _sprites field from it.
        JsonUtility.FromJsonOverwrite("{\"_sprites\":[" + string.Join(",", Languages.Select(l => "{\"sprite\":\"Sprites/Flag_" + l + "\",\"language\":\"" + l + "\"}")) + "]}", flag);

        var about = ViewPrefab<ViewAbout>(views);
        Buttons(about, "_buttonBack");
        Texts(about, "_textTitle", "about_title");
        Texts(about, "_textBody", "about_body");

        var help = ViewPrefab<ViewHelpContent>(views);
        Buttons(help, "_buttonBack", "_buttonPrev", "_buttonNext");
        // Find returns the first child of that name, which is the button Buttons has just made,
        // since Buttons creates exactly one child per name.
        help.transform.Find("_buttonPrev").gameObject.AddComponent<DisableButton>();
        help.transform.Find("_buttonNext").gameObject.AddComponent<DisableButton>();
        Texts(help, "_textTitle", "help_title");
        var scroll = Child(help.gameObject, "_scroll");
        // Scroll and content both span the screen; the RectMask2D then hides whatever part of the
        // content lies outside the scroll's own rectangle.
        scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
        scroll.AddComponent<RectMask2D>();
        var content = Child(scroll, "_content").GetComponent<RectTransform>();
        content.sizeDelta = new Vector2(Screen.width, Screen.height);
        // The panel prefab holds the instruction text and a container with the yes and no buttons,
        // which the scroll clones for each stage.
        var panel = new GameObject("ComponentOnboardingPanel", typeof(RectTransform));
        panel.transform.SetParent(prefabs.transform, false);
        var onboardingPanel = panel.AddComponent<ComponentOnboardingPanel>();
        var buttons = Child(panel, "_buttonContainer");
        Set(onboardingPanel, ("_textInstruction", Child(panel, "_textInstruction").AddComponent<TextMeshProUGUI>()), ("_buttonContainer", buttons),
            ("_buttonYes", Child(buttons, "_buttonYes").AddComponent<Button>()), ("_buttonNo", Child(buttons, "_buttonNo").AddComponent<Button>()));
        Set(scroll.AddComponent<OnboardingHorizontalScroll>(), ("_content", content), ("_prefab", onboardingPanel));
        // Range(1, 4) yields the keys help_1 to help_4; unlike Stage(), these stages carry no icon
        // sprites.
        Set(help, ("_scroll", scroll.GetComponent<OnboardingHorizontalScroll>()),
            ("_stages", Enumerable.Range(1, 4).Select(i => new OnboardingStage { text = "help_" + i }).ToArray()));
    }

    // The voice-over lines and clips (Resources/VoiceOver.json), set on the controller before it wakes.
    static void VoiceOver()
    {
        // The object is inactive when the controller is added, so its Awake waits until
        // SetActive(true), after the JSON has filled its fields.
        var go = new GameObject("VoiceOverController");
        go.SetActive(false);
        JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("VoiceOver").text, go.AddComponent<VoiceOverController>());
        go.SetActive(true);
    }

    static GameObject Child(GameObject parent, string name)
    {
        // A new object is made on every call, even when the parent already has a child of that
        // name; Texts relies on this to make sibling copies.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // A button with its click sound from the audio library.
    static Button UIButton(Component view, string name)
    {
        var go = Child(view.gameObject, name);
        var button = go.AddComponent<Button>();
        // The click sound key is "back" only for a child named "_buttonBack" and "click" for every
        // other button.
        Set(go.AddComponent<ButtonSFX>(), "_audio", new AudioLibraryReference { library = Resources.Load<AudioLibrary>("AudioLibrary"), key = name == "_buttonBack" ? "back" : "click" });
        return button;
    }

    static void Buttons(Component view, params string[] names)
    {
        // Each name serves as both the child's name and the view field that receives its Button.
        foreach (string name in names) Set(view, name, UIButton(view, name));
    }

    // A text of the prefab in each language, shown only in its own (LocalisedActive).
    static void Texts(Component view, string name, string key)
    {
        // For Texts(menu, "_textTitle", "menu_title") this makes four "_textTitle" children, each
        // holding that key's string in one language and active only while that language is chosen.
        foreach (string language in Languages)
        {
            var go = Child(view.gameObject, name);
            go.AddComponent<TextMeshProUGUI>().text = LocalisationController.instance.GetString(key, language);
            Set(go.AddComponent<LocalisedActive>(), "_showForLanguages", new[] { language });
        }
    }
}
