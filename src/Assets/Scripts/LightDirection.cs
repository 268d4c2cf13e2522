using UnityEngine;

public class LightDirection : MonoBehaviour
{
    // Update is called once per frame
    void Update() {
        // Yaw follows the camera plus 45 degrees; pitch and roll stay.
        this.transform.eulerAngles = new Vector3(this.transform.eulerAngles.x, Camera.main.transform.eulerAngles.y + 45f, this.transform.eulerAngles.z);
    }
}
