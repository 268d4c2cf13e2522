// Stand-in for UnityEngine.UI graphics (Graphic, Image, RawImage, Text; no renderer here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Graphics only hold color, material and content.
    /// </summary>
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_defaultMaterial;
        Material _material;

        public virtual Color color { get; set; } = Color.white;
        public virtual Material material
        {
            get => _material != null ? _material : (s_defaultMaterial ??= new Material { name = "Default UI Material" });
            set => _material = value;
        }
        public RectTransform rectTransform => GetComponent<RectTransform>();

        // Nothing is drawn, so there is no mesh or material to rebuild.
        public virtual void SetMaterialDirty() { }
        /// <summary>
        /// Unlike Unity, Image and RawImage don't resize to their sprite or texture here.
        /// </summary>
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string _text = "";
        public virtual string text { get => _text; set => _text = value ?? ""; }
        public int fontSize { get; set; } = 14;
    }
}
