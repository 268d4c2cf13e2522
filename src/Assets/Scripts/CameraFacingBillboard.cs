/*
 * Each frame, copies the main camera's forward and up axes onto this object's rotation.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
    void Update()
    {
        Transform camTransform = Camera.main.transform;
        transform.LookAt(transform.position + camTransform.rotation * Vector3.forward, camTransform.rotation * Vector3.up);
    }
}
