/*
 * Base for label overlays drawn by a second camera that mirrors the main camera. Awake copies the
 * main camera's settings onto _camera, dims other sound effects and plays an optional UI clip.
 * LateUpdate then keeps that camera's pose matched every frame. Subclasses extend Awake and
 * LateUpdate and may override the pause hooks.
 */
using UnityEngine;
using UnityEngine.Rendering;

public abstract class BaseLabel : MonoBehaviour
{
    [SerializeField] Color _backgroundDark = Color.black;
    [SerializeField] Color _backgroundLight = Color.white;
    [SerializeField] protected AudioClip _clip;

    [SerializeField] protected Camera _camera;
    [SerializeField] protected Material _material;

    [SerializeField] protected LabelHelper _singleLabel;
    [SerializeField] protected LabelHelper _tripleLabel;

    public Color backgroundDark { get { return _backgroundDark; } }
    public Color backgroundLight { get { return _backgroundLight; } }
    public Camera interactionCamera { get { return _camera; } }

    protected CommandBuffer _buffer;
    protected Camera _followCamera;

    protected virtual void Awake()
    {
        _followCamera = Camera.main;

        // CopyFrom overwrites the culling mask as well, so the mask is saved first and restored
        // afterwards; this keeps the camera's own layers.
        int cacheMask = _camera.cullingMask;
        _camera.CopyFrom(_followCamera);
        _camera.cullingMask = cacheMask;

        Singleton<SoundController>.Instance.DimAllSoundEffectWithTime(2.0f);

        if (_clip != null)
        {
            Singleton<SoundController>.Instance.PlayUISound(_clip);
        }
    }

    public virtual void EnterPause()
    {
        // Do nothing
    }

    public virtual void ExitPause()
    {
        // Do nothing
    }

    protected virtual void LateUpdate()
    {
        // Runs in LateUpdate, so the pose it copies includes any movement the followed camera made
        // during Update this frame.
        _camera.transform.SetPositionAndRotation(_followCamera.transform.position, _followCamera.transform.rotation);
    }
}
