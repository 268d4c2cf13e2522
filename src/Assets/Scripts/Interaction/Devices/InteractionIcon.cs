/*
 * Each LateUpdate puts the icon on a ring of _radius around its parent on the camera's side,
 * scales it linearly with camera distance and turns it toward the camera.
 */
using UnityEngine;

public class InteractionIcon : MonoBehaviour
{
    #region Config
    [SerializeField]
    private float _radius;
    #endregion
    #region Resources
    [SerializeField]
    private Transform _camera;
    #endregion
    #region Reference
    [SerializeField]
    private float _targetDistance;
    [SerializeField]
    private float _scaleAtDistance;
    [SerializeField]
    private float _yOffset;
    #endregion
    #region Properties
    public float radius { get { return _radius; } set { _radius = value; } }
    #endregion

    public void useMainCamera()
    {
        _camera = Camera.main.transform;
    }
	
    private void LateUpdate()
    {
        var offset = transform.parent.position - _camera.position;
        // Example: with _scaleAtDistance 0.1 and _targetDistance 1, a camera 2 away gives a scale
        // of 0.2. _targetDistance must be nonzero.
        var scale = _scaleAtDistance * (offset.magnitude / _targetDistance);
        var angle = Mathf.Atan2(offset.z, offset.x);
        
        // The negated radius places the icon in the parent's local space opposite the
        // parent-to-camera direction, which is toward the camera in XZ.
        transform.localPosition = new Vector3(Mathf.Cos(angle) * -_radius, _yOffset, Mathf.Sin(angle) * -_radius);
        transform.localScale = new Vector3(-scale, scale, scale);
        transform.LookAt(_camera);
    }
}
