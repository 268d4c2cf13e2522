/*
 * Acts as a UI material modifier that gives its Image a per-instance copy of the base material,
 * filled with the letter texture, the mask texture and the reveal amount. When animation changes
 * properties, the Image is marked dirty only if reveal differs from the value last written, which
 * makes the UI call GetModifiedMaterial again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
public sealed class LogoLetter : UIBehaviour, IMaterialModifier
{
    [SerializeField]
    private Texture2D _textureLetter;

    [SerializeField]
    private Texture2D _textureMask;

    [SerializeField, Range(0f, 1f)]
    private float _reveal;

    private Image _image;

    private Material _materialInstance;

    private float _lastReveal = -1f;

    public Material GetModifiedMaterial(Material baseMaterial)
    {
        if(_materialInstance == null)
        {
            // The copy is made once and reused, so property changes never touch the shared base
            // material.
            _materialInstance = Object.Instantiate(baseMaterial);
        }

        _materialInstance.SetTexture("_MainTex", _textureLetter);
        _materialInstance.SetTexture("_MaskTex", _textureMask);
        _materialInstance.SetFloat("_Reveal", _reveal);

        _lastReveal = _reveal;

        return _materialInstance;
    }

    protected override void OnDidApplyAnimationProperties()
    {
        if(_image == null)
        {
            _image = GetComponent<Image>();
        }

        if(_reveal != _lastReveal)
        {
            _image.SetMaterialDirty();
        }
    }
}
