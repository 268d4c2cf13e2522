/*
 * Draws a scrolling timeline whose chapters sit end to end, each as wide in pixels as its duration
 * times widthPerSecond. Setup must run before Render: it totals the durations and creates one
 * hidden area image and one start marker per chapter. Render puts the playhead at the rect's
 * pivot, hides chapters wholly out of view and passes the rest to RenderChapter to clip, size,
 * colour and configure.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class TimelineRenderer : MonoBehaviour
{
    /// <summary>
    /// These IDs are looked up once, so the per-frame material calls avoid string lookups.
    /// </summary>
    private static readonly int kShaderWidth          = Shader.PropertyToID("_Width");
    private static readonly int kShaderSpacing        = Shader.PropertyToID("_Spacing");
    private static readonly int kShaderUOffset        = Shader.PropertyToID("_UOffset");
    private static readonly int kShaderVOffset        = Shader.PropertyToID("_VOffset");
    private static readonly int kShaderVFalloffWidth  = Shader.PropertyToID("_VFalloffWidth");
    private static readonly int kShaderVFalloffRatio  = Shader.PropertyToID("_VFalloffRatio");
    private static readonly int kShaderColorStart     = Shader.PropertyToID("_ColorStart");
    private static readonly int kShaderColorEnd       = Shader.PropertyToID("_ColorEnd");
    private static readonly int kShaderFade           = Shader.PropertyToID("_Fade");

#region Prefabs

    [Header("Prefabs")]

    [SerializeField]
    private RawImage _timelineMarkerPrefab;

    [SerializeField]
    private Gradient _gradient;

#endregion Prefabs

#region Settings

    [Header("Settings")]

    [SerializeField]
    private float _widthPerSecond = 200;

    [SerializeField, Range(0, 1)]
    private float _curveHeightOffset = 0.4f;

    [SerializeField, Range(0, 1)]
    private float _curveDistanceRatio = 0.5f;

    [SerializeField, Range(0, 1)]
    private float _chapterMarkerOffset = 0.3f;

    /// <summary>
    /// Scales each chapter's marker spacing, which both pushes the area's start right of the
    /// chapter start and sets the shader spacing.
    /// </summary>
    [SerializeField]
    private float _markerSpacingScalar = 1f;

    /// <summary>
    /// Shared by every chapter and marker material and exposed through fade.
    /// </summary>
    [SerializeField]
    private Vector2 _fade = new Vector2(0.5f, 1f);

#endregion Settings

    private RectTransform _rectTransform;

    private float _totalDuration;

    private IList<Chapter> _chapters;
    private RawImage[] _chapterImages;
    private RawImage[] _chapterMarkers;

    public Vector4 fade => new Vector4(_fade.x, _fade.y, 0f, 0f);

    public float totalDuration => _totalDuration;

    public void Setup(IList<Chapter> chapters)
    {
        _chapters = chapters;
        _rectTransform = GetComponent<RectTransform>();

        _totalDuration = 0f;

        for(var i = 0; i < _chapters.Count; ++i)
        {
            var chapter = _chapters[i];
            _totalDuration += chapter.GetTime().GetDuration();
        }

        int chapterCount = _chapters.Count;

        _chapterImages = new RawImage[chapterCount];
        _chapterMarkers = new RawImage[chapterCount];

        for(int i = 0; i < chapterCount; ++i)
        {
            _chapterImages[i] = CreateImage($"Chapter{i + 1}_Area");

            var chapterMarker = CreateImage($"Chapter{i + 1}_Marker");
            chapterMarker.material.SetFloat(kShaderWidth, 4f);
            chapterMarker.material.SetFloat(kShaderUOffset, 0f);
            chapterMarker.material.SetFloat(kShaderVOffset, 0f);
            chapterMarker.material.SetFloat(kShaderSpacing, 4f);

            _chapterMarkers[i] = chapterMarker;
        }
    }

    private RawImage CreateImage(string name)
    {
        var image = Instantiate(_timelineMarkerPrefab, _rectTransform);
        image.gameObject.SetActive(false);
        image.gameObject.name = name;

        // Each image gets its own material copy, since every chapter is given its own width,
        // offset and colours.
        var sharedMaterial = image.material;
        var material = Instantiate(sharedMaterial);
        image.material = material;
        return image;
    }

    public void Render(float time)
    {
        float startTime = 0f;
        // Converts time to a pixel position on the whole timeline; the visible span is that
        // position plus the rect's local bounds. With a 1000-pixel rect and a centred pivot, 10 s
        // at 200 pixels per second spans 1500 to 2500.
        float position = time * _widthPerSecond;
        
        float screenMinX = position + _rectTransform.rect.xMin;
        float screenMaxX = position + _rectTransform.rect.xMax;
        // Gives the playhead's local x from the rect's left edge, which equals -xMin: 500 in the
        // example above.
        float screenCenter = position - screenMinX;

        int chapterCount = _chapters.Count;

        for(int index = 0; index < chapterCount; ++index)
        {
            var chapter = _chapters[index];

            float duration = chapter.GetTime().GetDuration();

            float minX = startTime * _widthPerSecond;
            float maxX = (startTime + duration) * _widthPerSecond;

            // Skips a chapter only when it ends before the span or starts after it.
            if(minX > screenMaxX || maxX < screenMinX)
            {
                _chapterImages[index].gameObject.SetActive(false);
                _chapterMarkers[index].gameObject.SetActive(false);
            }
            else
            {
                RenderChapter(index, minX, maxX, screenMinX, screenMaxX, screenCenter);
            }

            startTime += duration;
        }
    }

    private void RenderChapter(int index, float minX, float maxX, float screenMinX, float screenMaxX, float center)
    {
        var chapter = _chapters[index];
        var chapterImage = _chapterImages[index];
        var chapterMarker = _chapterMarkers[index];

        chapterImage.gameObject.SetActive(true);
        
        // Hides the start marker while the chapter start is within four pixels of the playhead.
        chapterMarker.gameObject.SetActive(Mathf.Abs(minX - screenMinX - center) > 4);

        // Clips the area to the span, and its start also trails the chapter start by the scaled
        // spacing. For a chapter from 1000 to 3000 with spacing 10, the example gives realMinX
        // 1500 and realMaxX 2500.
        float realMinX = Mathf.Max(minX + chapter.GetMarkerSpacing() * _markerSpacingScalar, screenMinX);
        float realMaxX = Mathf.Min(maxX, screenMaxX);

        // Records the part of the chapter cut off on the left as a fraction of the visible width,
        // here (1500 - 1000) / 1000 = 0.5.
        float uOffset = (realMinX - minX) / (realMaxX - realMinX);

        // Picks colours by position on the whole timeline; for a 20 s timeline of 4000 pixels the
        // example samples 0.375 and 0.625.
        var colorStart = _gradient.Evaluate(realMinX / (_totalDuration * _widthPerSecond));
        var colorEnd = _gradient.Evaluate(realMaxX / (_totalDuration * _widthPerSecond));

        var chapterMaterial = chapterImage.material;
        chapterMaterial.SetFloat(kShaderWidth, realMaxX - realMinX);
        chapterMaterial.SetFloat(kShaderUOffset, uOffset);
        chapterMaterial.SetVector(kShaderFade, new Vector4(_fade.x, _fade.y, 0, 0));
        chapterMaterial.SetColor(kShaderColorStart, colorStart);
        chapterMaterial.SetColor(kShaderColorEnd, colorEnd);
        chapterMaterial.SetFloat(kShaderVOffset, _chapterMarkerOffset);
        chapterMaterial.SetFloat(kShaderSpacing, chapter.GetMarkerSpacing() * _markerSpacingScalar);

        chapterMaterial.SetFloat(kShaderVFalloffWidth, _rectTransform.rect.width * _curveDistanceRatio);
        chapterMaterial.SetFloat(kShaderVFalloffRatio, _curveHeightOffset);

        var chapterRectTransform = chapterImage.rectTransform;

        // Subtracts screenMinX to turn timeline pixels into insets from the parent's left edge.
        chapterRectTransform.SetInsetAndSizeFromParentEdge(
            RectTransform.Edge.Left,
            realMinX - screenMinX,
            realMaxX - realMinX);

        chapterRectTransform.SetInsetAndSizeFromParentEdge(
            RectTransform.Edge.Top,
            0f,
            _rectTransform.rect.height);

        // Makes the marker a four-pixel strip centred on the chapter's true start, not on the
        // spaced start the area uses.
        chapterMarker.rectTransform.SetInsetAndSizeFromParentEdge(
            RectTransform.Edge.Left,
            minX - screenMinX - 2,
            4);

        chapterMarker.rectTransform.SetInsetAndSizeFromParentEdge(
            RectTransform.Edge.Top,
            0f,
            _rectTransform.rect.height);

        chapterMarker.material.SetFloat(kShaderVFalloffRatio, _curveHeightOffset);
        chapterMarker.material.SetFloat(kShaderVFalloffWidth, _rectTransform.rect.width * _curveDistanceRatio);
        chapterMarker.material.SetVector(kShaderFade, new Vector4(_fade.x, _fade.y, 0, 0));
    }
}
