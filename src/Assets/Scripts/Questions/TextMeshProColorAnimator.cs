/*
 * Every frame, in edit mode too, copies the animatable color field to the text and rebuilds its
 * mesh so the change shows.
 */
using TMPro;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(TMP_Text))]
public class TextMeshProColorAnimator : MonoBehaviour
{
    public Color color;

    private TMP_Text _text;

    protected void Update()
    {
        if(_text == null)
        {
            _text = GetComponent<TMP_Text>();
        }

        _text.color = color;

        _text.ForceMeshUpdate();
    }
}
