/*
 * Copies the timeline's fade vector into this Image's material every frame, so the marker fades
 * with the values the timeline gives its chapters.
 */
using UnityEngine;
using UnityEngine.UI;
using Localisation;

public class MarkerMaterialAnimation : MonoBehaviour
{
    private static readonly int kShaderFade = Shader.PropertyToID("_Fade");

    [SerializeField]
    private TimelineRenderer _timeline = null;

    private Material _material = null;

    protected void Start()
    {
        _material = GetComponent<Image>().material;
    }

    protected void Update()
    {
        _material.SetVector(kShaderFade, _timeline.fade);
    }
}
