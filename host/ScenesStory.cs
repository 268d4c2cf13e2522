// The scene settings of the story's views: the timeline HUD, chapter titles, chapter selection and discover.
using System;
using Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UView;

public static partial class Scenes
{
    static void StoryViews(ViewController views)
    {
        // This single reference is shared by the HUD's scroll sound and the chapter selection's
        // scroll audio.
        var scroll = new AudioLibraryReference { library = Resources.Load<AudioLibrary>("AudioLibrary"), key = "scroll" };

        // HUD: full screen; the chapter bar across it; subtitles and the swipe-up prompt in their containers;
        // the camera preview with the components it looks up; the scroll tick sound
        var hud = ViewPrefab<ViewTimeline>(views);
        StorySize(hud, Screen.width, Screen.height);
        // The bar spans the screen's width and is 160 units tall; its marker prefab is a RawImage
        // under the prefabs object, and the RawImages placed under the bar are what App.Screen
        // lists as the chapter bar.
        var bar = StoryChild(hud, "_timelineRenderer").AddComponent<TimelineRenderer>();
        StorySize(bar, Screen.width, 160);
        Set(bar, "_timelineMarkerPrefab", StoryChild(prefabs.transform, "TimelineMarker", typeof(RawImage)).GetComponent<RawImage>());
        var subtitles = StoryChild(hud, "_containerSubtitles");
        var chevron = StoryChild(hud, "_containerChevron", typeof(Animator));
        // The chevron borrows the HUD's animator controller, so the HUD prefab must already carry
        // an Animator, or this dereferences null and throws.
        chevron.GetComponent<Animator>().runtimeAnimatorController = hud.GetComponent<Animator>().runtimeAnimatorController;
        var prompt = StoryChild(chevron.transform, "_promptTextGroup", typeof(CanvasGroup));
        // These are the same four codes as Languages; each prompt copy holds the "TimelinePrompt"
        // string in one language and is shown only in that language.
        foreach (string language in new[] { "en", "fr", "de", "it" })
        {
            var text = StoryChild(prompt.transform, "_textPrompt", typeof(TextMeshProUGUI));
            text.GetComponent<TextMeshProUGUI>().text = LocalisationController.instance.GetString("TimelinePrompt", language);
            Set(text.AddComponent<LocalisedActive>(), "_showForLanguages", new[] { language });
        }
        // The scroll sound needs the AudioSource added on the same object alongside it.
        var sfx = StoryChild(hud, "_scrollSFX", typeof(AudioSource)).AddComponent<ChapterScrollSFX>();
        Set(sfx, "_clip", scroll);
        // The subtitle text is a child of its container, so moving or hiding the container also
        // moves or hides the subtitles.
        Set(hud, ("_timelineRenderer", bar), ("_scrollSFX", sfx),
            ("_containerSubtitles", subtitles.transform), ("_textSubtitles", StoryChild(subtitles.transform, "_textSubtitles", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>()),
            ("_containerChevron", chevron.transform), ("_animationChevron", chevron.AddComponent<ViewAnimationController>()),
            ("_promptTextGroup", prompt.GetComponent<CanvasGroup>()),
            ("_imagePreview", StoryChild(hud, "_imagePreview", typeof(CanvasGroup), typeof(RawImage)).AddComponent<ComponentCameraPreview>()));
        Buttons(hud, "_buttonCamera", "_buttonPause", "_buttonChapters");

        // Title card: index, title, description and time; no call to action
        var title = ViewPrefab<ViewChapterTitle>(views);
        // The card's call to action is made and assigned but starts inactive, so the title card
        // shows no button.
        var card = StoryChild(title, "_chapterTitle").AddComponent<ComponentChapterTitle>();
        var cta = StoryChild(card, "_buttonCTA");
        cta.SetActive(false);
        Set(card, ("_buttonCTA", cta.AddComponent<Button>()), ("_ctaLabel", cta.AddComponent<TextMeshProUGUI>()));
        Set(title, "_chapterTitle", card);

        // Chapter selection: full screen; buttons that grey out; the chapter cards in a scroll that clips
        // to one card; the star-selfie entry after the chapters
        var selection = ViewPrefab<ViewChapterSelection>(views);
        StorySize(selection, Screen.width, Screen.height);
        // These four buttons also get a DisableButton, through which the view greys them out,
        // while close and menu stay plain buttons.
        foreach (string name in new[] { "_buttonPlay", "_buttonReplay", "_buttonNext", "_buttonPrev" })
        {
            var button = UIButton(selection, name);
            button.gameObject.AddComponent<DisableButton>();
            Set(selection, name, button);
        }
        Buttons(selection, "_buttonClose", "_buttonMenu");
        // The scroll and its content are both the screen's width and 1200 units tall; the mask
        // clips the content to the scroll's rectangle.
        var chapters = StoryChild(selection, "_chapterScroll", typeof(RectMask2D)).AddComponent<ChapterHorizontalScroll>();
        StorySize(chapters, Screen.width, 1200);
        var content = StoryChild(chapters, "_content");
        StorySize(content.transform, Screen.width, 1200);
        // The chapter card prefab sits under the prefabs object, and its call to action is a full
        // UIButton with the click sound.
        var chapterCard = StoryChild(prefabs.transform, "ChapterCard").AddComponent<ComponentChapterTitle>();
        Set(chapterCard, "_buttonCTA", UIButton(chapterCard, "_buttonCTA"));
        Set(chapters, ("_prefab", chapterCard),
            ("_viewport", chapters.transform), ("_content", content.transform));
        // The star-selfie entry is the "Chapters/StarFace" ChapterSO asset from Resources; the
        // view offers it after the chapters.
        Set(selection, ("_chapterScroll", chapters), ("_timelineScrollAudio", scroll),
            ("_chapterStarSelfie", Resources.Load<ChapterSO>("Chapters/StarFace")));

        // Discover: a question button prefab, filled per info card; the CERN and Google links
        var question = UIButton(prefabs.transform, "_buttonQuestion").gameObject.AddComponent<ComponentQuestion>();
        // The question prefab's _button field points at the Button that UIButton put on the same
        // object.
        Set(question, "_button", question.GetComponent<Button>());
        Set(ViewPrefab<ViewDiscoverQuestions>(views), "_prefabQuestion", question);
        Buttons(ViewPrefab<ViewDiscoverQuestions>(views), "_buttonBack");
        var discover = ViewPrefab<ViewDiscoverContent>(views);
        Buttons(discover, "_buttonBack");
        // Each tuple gives the button and field name, the link's text key and its address; Setup
        // receives the key and address, and the view's field holds the plain Button.
        foreach (var (name, key, url) in new[] { ("_buttonCern", "LinkCern", "https://home.cern"), ("_buttonGoogle", "LinkGoogle", "https://artsandculture.google.com") })
        {
            var go = UIButton(discover, name).gameObject;
            var link = go.AddComponent<ComponentLink>();
            Set(link, ("_button", go.GetComponent<Button>()), ("_text", StoryChild(go.transform, "_text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>()));
            link.Setup(new Link { Name = key, Url = url });
            Set(discover, name, go.GetComponent<Button>());
        }
    }

    // A child object of a view prefab with the given components.
    static GameObject StoryChild(Component parent, string name, params Type[] components)
    {
        // Like Child, this always creates a new RectTransform object, but it takes any component
        // as parent and adds the listed components in order.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// This cast throws when the component's transform is not a RectTransform, so it only works on
    /// UI objects.
    /// </summary>
    static void StorySize(Component c, float width, float height) => ((RectTransform)c.transform).sizeDelta = new Vector2(width, height);
}
