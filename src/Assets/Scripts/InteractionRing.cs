/*
 * Draws a flat circle of radius _radius with a LineRenderer in the object's local XZ plane. In
 * Play mode it also places evenly spaced dot prefabs around the circle. Start builds it once at
 * runtime, and OnValidate rebuilds the line in the editor whenever values change.
 */
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(LineRenderer))]
public class InteractionRing : MonoBehaviour 
{
    [SerializeField] Transform _camera;
    [SerializeField] InteractionDot _dotPrefab;
    [SerializeField] float _radius = 1f;
    [SerializeField] int _steps = 80;
    [SerializeField] int _dotCount = 8;
    [SerializeField] float _dotYOffset = 0.02727275f;
    LineRenderer lineRenderer;

    /// <summary>
    /// Read only when CreateRing runs, so a value set before Start shapes the ring; later changes
    /// don't redraw it.
    /// </summary>
    public float radius
    {
        get
        {
            return _radius;
        }

        set
        {
            _radius = value;
        }
    }

    public void SetAlpha(float alpha)
    {
        // Relies on lineRenderer having been fetched by Start or CreateRing.
        lineRenderer.material.color = new Color(1.0f, 1.0f, 1.0f, alpha);
    }

    void Start () 
	{
        lineRenderer = GetComponent<LineRenderer>();
        CreateRing();
    }

    void OnValidate () 
	{
		if (!Application.isPlaying) 
		{
            CreateRing();
        }
    }

    void CreateRing () 
	{
        if (lineRenderer == null) 
		{
            lineRenderer = GetComponent<LineRenderer>();
        }
        lineRenderer.positionCount = _steps;
        for (int i = 0; i < _steps; i++) 
		{
            // With 80 steps the points sit 4.5 degrees apart. i stops at _steps-1, so the last
            // point lands one step short of the first.
            float progress = (float)i / _steps;
            float radians = 360 * progress * Mathf.Deg2Rad;
            lineRenderer.SetPosition(i, new Vector3(Mathf.Cos(radians) * _radius, 0, Mathf.Sin(radians) * _radius));
        }

        // Dots are spawned only in Play mode, so edit-time rebuilds create no objects.
        if (Application.isPlaying)
        {
            for (int j = 0; j < _dotCount; j++)
            {
                float progress = (float)j / _dotCount;
                float radians = 360 * progress * Mathf.Deg2Rad;

                var dot = Instantiate(_dotPrefab, transform);
                // The 8 default dots sit 45 degrees apart, raised _dotYOffset above the line.
                dot.transform.localPosition = new Vector3(Mathf.Cos(radians) * _radius, _dotYOffset, Mathf.Sin(radians) * _radius);
                dot.Setup(_camera);
            }
        }
    }
}
