// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI): they keep their text and colour.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string _text = "";
        public virtual string text { get => _text; set => _text = value ?? ""; }

        // Nothing is drawn, so there is no text mesh to regenerate.
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
