/*
 * Makes the object named Earth interactive through its pin. Awake moves Earth and all its children
 * onto the Interaction layer, shows the pin and its circle, sizes and hides the icon, and starts a
 * timed sequence of hints. BindPinEvent must then supply the callback and find the pin's trigger
 * collider. While the primary button is held, Update raycasts against that collider through the
 * device camera. A hit runs OnInteract, which calls the callback, disables the circle and restores
 * Earth's saved layer.
 */
using System;
using System.Collections;
using UnityEngine;

public sealed class InteractionCamera : BaseInteraction
{
    #region Resources
    [SerializeField]
    private InteractionIcon _interactionIcon;
    #endregion

    #region Config
    [SerializeField]
    private float _targetStarScale = .76f;
    #endregion

    #region States
    private GameObject _earth;
    private Collider _earthCollider;
    private Collider _pinCollider;
    private int _lastLayer;
    private Action _onComplete;

    #endregion

    private readonly string locationEventTag = "LocationArea";

    /// <summary>
    /// Needs a child named exactly LocationTrigger(Clone) under Earth. Update uses _pinCollider, so
    /// this must run before any press.
    /// </summary>
    public void BindPinEvent(Action onComplete)
    {
        _onComplete = onComplete;
        _pinCollider = _earth.transform.Find("LocationTrigger(Clone)").GetComponent<Collider>();
    }

    public void OnDestroy() {
        EventManager.TriggerEvent("HideInstructionsUI", string.Empty, null);
    }
    #region Native implementations
    protected override void Awake()
    {
        base.Awake();

        blockInteraction = true;
        _earth = GameObject.Find("Earth");
        _earthCollider = _earth.GetComponent<Collider>();
        _lastLayer = _earth.layer;
        var interactionLayer = LayerMask.NameToLayer("Interaction");
        SetLayerRecursive(_earth.transform, interactionLayer);

        var pinHelper = _earth.GetComponent<PinHelper>();
        pinHelper.setPinVisible();
        pinHelper.ChangeCircleLayer(interactionLayer);

        // The icon radius scales with Earth's size relative to the target scale: an Earth scale of
        // 1.52 against 0.76 doubles it.
        var scaleRatio = _earth.transform.localScale.x / _targetStarScale;
        _interactionIcon.radius *= scaleRatio;

        _interactionIcon.transform.position = _earth.transform.position + new Vector3(0, -.08f, 0);
        _interactionIcon.gameObject.SetActive(false);

        StartCoroutine(showInstruction());
    }

    /// <summary>
    /// The delays add up: the hold hint shows at 5.5 s, a hide is sent at 9 s and the flip hint
    /// shows at 17.5 s.
    /// </summary>
    IEnumerator showInstruction() {
        yield return new WaitForSeconds(5.50f);
        EventManager.TriggerEvent("ShowInstructionsUI", "HintHoldEarth", null);
        yield return new WaitForSeconds(3.50f);
        EventManager.TriggerEvent("HideInstructionsUI", "HintFlipCamera", null);
        yield return new WaitForSeconds(8.50f);
        EventManager.TriggerEvent("ShowInstructionsUI", "HintFlipCamera", null);
    }

    public override void Pause()
    {
        _paused = true;
    }
    public override void Resume()
    {
        _paused = false;
    }
    #endregion


    private void Update()
    {
        if(Input.GetMouseButton(0))
        {
            var m = Input.mousePosition;
            Ray ray = _camera.ScreenPointToRay(m);

            RaycastHit hit;

            // Fires on every frame the button stays down over the pin, not only on the first
            // press.
            if(_pinCollider.Raycast(ray, out hit, float.MaxValue))
            {
                OnInteract(_onComplete);
            }
        }
    }

    #region Overridable interaction functions
    /// <summary>
    /// The callback runs before the circle is disabled and the layer restored.
    /// </summary>
    public override void OnInteract(Action onComplete)
    {
        onComplete();
        _earth.GetComponent<PinHelper>().DisableCircle();
        SetLayerRecursive(_earth.transform, _lastLayer);
    }
    #endregion

    #region Psuedo functions
    /// <summary>
    /// Depth-first, so every descendant gets the layer, not only direct children.
    /// </summary>
    static private void SetLayerRecursive(Transform target, int layer)
    {
        target.gameObject.layer = layer;

        for (int i = 0, c = target.childCount; i < c; ++i)
        {
            SetLayerRecursive(target.GetChild(i), layer);
        }
    }
    #endregion

    /// <summary>
    /// Intersects the ray with the plane at constant z facing +z. If the ray is parallel,
    /// Plane.Raycast leaves the distance at 0 and the ray origin is returned.
    /// </summary>
    private Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z)
    {
        Ray ray = _camera.ScreenPointToRay(screenPosition);
        Plane xy = new Plane(Vector3.forward, new Vector3(0, 0, z));
        float distance;
        xy.Raycast(ray, out distance);
        return ray.GetPoint(distance);
    }
}
