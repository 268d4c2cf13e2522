/*
 * Turns this object every frame to face the transform given to Setup, and does nothing until then.
 */
using UnityEngine;

public class InteractionDot : MonoBehaviour {
    private Transform _lookAt;
    public void Setup(Transform lookAt)
    {
        _lookAt = lookAt;
    }

    private void LateUpdate()
    {
        if (_lookAt != null)
        {
            transform.LookAt(_lookAt);
        }
    }
}
