// Stand-in for the YoloProcessor hand detector (a neural network on the camera image): it reports what the
// player's input says. A press (tap or hold) is an open hand at that point; key F held is a fist.
using UnityEngine;

public static class YoloMessageQueue
{
    // Same order as the app's MLTracker.DetectTarget (No, Hand, Fist), which casts this value.
    public enum Item { None = 0, HandDetected = 1, FistDetected = 2 }
}

public class YoloProcessor : MonoBehaviour
{
    private const float kHandSize = 0.3f;

    private bool _active = true;
    private bool _processing = true;
    private Vector2 _position = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
    private Vector3 _boundary;

    public void setActive(bool active)
    {
        _active = active;
        _processing = active;
    }

    public void disableProcessing() => _processing = false;

    // Screen position of the hand in pixels.
    public YoloMessageQueue.Item getDetectionStatus(out Vector2 position)
    {
        var item = YoloMessageQueue.Item.None;
        if (_active && _processing)
        {
            bool pressed = Input.GetMouseButton(0);
            if (pressed) _position = Input.mousePosition;
            if (Input.GetKey(KeyCode.F)) item = YoloMessageQueue.Item.FistDetected;
            else if (pressed) item = YoloMessageQueue.Item.HandDetected;
        }
        if (item != YoloMessageQueue.Item.None)
            _boundary = new Vector3(_position.x / Screen.width, 1f - _position.y / Screen.height, kHandSize);
        position = _position;
        return item;
    }

    // Centre of the last hand seen, in viewport units from the top left, and its size.
    public Vector3 getHandBoundary() => _boundary;
}
