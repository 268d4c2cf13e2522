/*
 * Base class for interactive devices that render through their own camera, which is kept in step
 * with the main camera. Awake copies the main camera's settings into the serialized camera but
 * keeps that camera's own culling mask. LateUpdate then copies the main camera's position and
 * rotation onto it every frame. Interact is the public entry point: it does nothing while paused,
 * plays the UI clip unless in test mode, hides the icon and passes the callback to the subclass's
 * OnInteract.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public abstract class BaseInteraction : MonoBehaviour
{
    #region Config
    [SerializeField]
    private Color _backgroundDark = Color.black;
    [SerializeField]
    private Color _backgroundLight = Color.white;
    #endregion
    #region Resources
    [SerializeField]
    protected AudioClip _clip;
    [SerializeField]
    protected Camera _camera;
    [SerializeField]
    protected GameObject _icon;
    [SerializeField]
    protected bool _test;
    [SerializeField]
    private Collider _button;
    #endregion
    #region States
    protected Camera _followCamera;
    protected bool _paused;
    #endregion
    #region Interactions' properties
    /// <summary>
    /// Only subclasses can set this; InteractionCamera sets it to true in its Awake.
    /// </summary>
    public bool blockInteraction { get; protected set; }
    public Color backgroundDark { get { return _backgroundDark; } }
    public Color backgroundLight { get { return _backgroundLight; } }
    public Collider button { get { return _button; } }
    public Camera interactionCamera { get { return _camera; } }
    public bool IsPaused { get { return _paused; } }
    #endregion
    #region Overridable interaction functions

    public abstract void OnInteract(Action onComplete);
    #endregion
    #region Native implementations
    /// <summary>
    /// Fills _followCamera, which LateUpdate reads, so subclasses must call this before anything
    /// else. CopyFrom overwrites every camera setting, including the culling mask, so the mask is
    /// saved first and put back afterwards.
    /// </summary>
    protected virtual void Awake()
    {
        _followCamera = Camera.main;
        int oldLayer = _camera.cullingMask;
        _camera.CopyFrom(_followCamera);
        _camera.cullingMask = oldLayer;
    }

    protected Vector3 getWorldPosition(Vector3 pos) {
        return transform.TransformPoint(pos);
    }

    public virtual void Pause() { _paused = true; }
    public virtual void Resume() { _paused = false; }

    protected virtual void LateUpdate()
    {
        _camera.transform.SetPositionAndRotation(
            _followCamera.transform.position,
            _followCamera.transform.rotation);
    }

    public void Interact(Action onComplete)
    {
        // A paused device ignores the call entirely: the icon stays visible and the callback is
        // never passed on.
        if (_paused) return;

        if(!_test) Singleton<SoundController>.Instance.PlayUISound(_clip);
        _icon.gameObject.SetActive(false);
        OnInteract(onComplete);
    }
    #endregion

    #region Ripple overlay functions
    /// <summary>
    /// Each call adds a new RippleOverlay component to the device camera's GameObject, fills its
    /// fields and only then calls Init. The two-centre overload below does the same with
    /// doubleRipple set.
    /// </summary>
    protected virtual RippleOverlay TriggerRippleOverlay(Vector3 center, float time = 5f) {
        var overlay = _camera.gameObject.AddComponent(typeof(RippleOverlay)) as RippleOverlay;
        overlay.duration = time;
        overlay.targetPosition0 = center;
        overlay.doubleRipple = false;
        overlay.Init();
        return overlay;
    }
    protected virtual RippleOverlay TriggerRippleOverlay(Vector3 center0, Vector3 center1, float time = 5f) {
        var overlay = _camera.gameObject.AddComponent(typeof(RippleOverlay)) as RippleOverlay;
        overlay.duration = time;
        overlay.targetPosition0 = center0;
        overlay.targetPosition1 = center1;
        overlay.doubleRipple = true;
        overlay.Init();
        return overlay;
    }
    #endregion
}
