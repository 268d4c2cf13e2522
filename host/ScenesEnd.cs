// The scene settings of the Earth-end quote, the star selfie and the end screen.
using UnityEngine;
using UnityEngine.UI;
using UView;

public static partial class Scenes
{
    static void EndViews(ViewController views)
    {
        // Quote: the text panel and the group of the Continue button, faded in by the view
        var quote = ViewPrefab<ViewEarthEnd>(views);
        var panel = Child(quote.gameObject, "EndTextPanel");
        panel.AddComponent<CanvasGroup>();
        Texts(panel.transform, "_textQuote", "end_quote");
        var group = Child(quote.gameObject, "Group");
        group.AddComponent<CanvasGroup>();
        Set(quote, "_buttonContinue", UIButton(group.transform, "_buttonContinue"));

        // Star selfie: camera and close; retake and done in the container the animations show; the hashtag; the preview
        var face = ViewPrefab<ViewStarFace>(views);
        Buttons(face, "_buttonCamera", "_buttonClose");
        var container = Child(face.gameObject, "_containerButtons");
        Set(face, ("_containerButtons", container), ("_buttonRetake", UIButton(container.transform, "_buttonRetake")),
            ("_buttonDone", UIButton(container.transform, "_buttonDone")));
        var hashtag = Child(face.gameObject, "_containerHashTag");
        Texts(hashtag.transform, "_textHashTag", "starface_hashtag");
        Set(face, "_containerHashTag", hashtag);
        Texts(face, "_textInstruction", "starface_instruction");
        var preview = Child(face.gameObject, "_photoPreview");
        preview.AddComponent<CanvasGroup>();
        preview.AddComponent<RawImage>();
        Set(face, "_photoPreview", preview.AddComponent<ComponentCameraPreview>());

        var end = ViewPrefab<ViewEnd>(views);
        Texts(end, "_textTitle", "end_title");
        Texts(end, "_textBody", "end_body");
        Buttons(end, "_buttonRestart", "_buttonChapters", "_buttonRetake");
    }
}
