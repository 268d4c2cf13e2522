/*
 * Turns this object every frame so that its forward axis points at the main camera.
 */
using UnityEngine;

public class AutoLookAt : MonoBehaviour {
    void Update() {
        this.transform.LookAt(Camera.main.transform);
    }
}
