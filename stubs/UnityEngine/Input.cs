// Stand-in for UnityEngine.Input: reads what the host queued for the coming frames (no touch screen here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        F = 102,
    }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public LocationInfo(float latitude, float longitude) { this.latitude = latitude; this.longitude = longitude; }
        public float latitude { get; }
        public float longitude { get; }
    }

    public class LocationService
    {
        // Stand-in only: the host decides whether the phone's location is available and where it is.
        public bool isEnabledByUser { get; set; } = true;
        public LocationInfo lastData { get; set; } = new LocationInfo(51.5074f, -0.1278f);
        public LocationServiceStatus status { get; private set; }
        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
        {
            Debug.Log("[Input.location] Start");
            // The status becomes Running or Failed at once; on a device, Unity's service first
            // reports Initializing.
            status = isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Failed;
        }
        public void Stop() { Debug.Log("[Input.location] Stop"); status = LocationServiceStatus.Stopped; }
    }

    public static class Input
    {
        static readonly Queue<(bool held, Vector2 pos)> s_pointer = new Queue<(bool, Vector2)>();
        static readonly Dictionary<KeyCode, int> s_queuedKeys = new Dictionary<KeyCode, int>();
        static HashSet<KeyCode> s_keysHeld = new HashSet<KeyCode>(), s_keysDown = new HashSet<KeyCode>();
        static bool s_held, s_prevHeld;
        static Vector2 s_pos, s_prevPos;

        public static LocationService location { get; private set; } = new LocationService();

        // Stand-in only: a press at a screen point on the next frame, released the frame after.
        public static void QueueTap(Vector2 position) => QueueHold(position, 1);
        // Stand-in only: a press held for the given number of frames, then released.
        public static void QueueHold(Vector2 position, int frames)
        {
            for (int i = 0; i < Math.Max(1, frames); i++) s_pointer.Enqueue((true, position));
            s_pointer.Enqueue((false, position));
        }
        // Stand-in only: a key pressed on the next frame and held for the given number of frames.
        public static void QueueKey(KeyCode key, int frames = 1) => s_queuedKeys[key] = Math.Max(1, frames);

        internal static void BeginFrame()
        {
            s_prevHeld = s_held; s_prevPos = s_pos;
            if (s_pointer.Count > 0) { var f = s_pointer.Dequeue(); s_held = f.held; s_pos = f.pos; }
            else s_held = false;
            var held = new HashSet<KeyCode>();
            foreach (var k in new List<KeyCode>(s_queuedKeys.Keys))
            {
                held.Add(k);
                if (--s_queuedKeys[k] <= 0) s_queuedKeys.Remove(k);
            }
            s_keysDown = new HashSet<KeyCode>(held); s_keysDown.ExceptWith(s_keysHeld);
            s_keysHeld = held;
        }
        internal static void ResetAll()
        {
            s_pointer.Clear(); s_queuedKeys.Clear(); s_keysHeld.Clear(); s_keysDown.Clear();
            s_held = s_prevHeld = false; s_pos = s_prevPos = Vector2.zero;
            location = new LocationService();
        }

        public static Vector3 mousePosition => new Vector3(s_pos.x, s_pos.y, 0);
        public static bool GetMouseButton(int button) => button == 0 && s_held;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_held && !s_prevHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && !s_held && s_prevHeld;
        /// <summary>
        /// The queued pointer also counts as one touch while it is held and on the frame it is
        /// released, so mouse and touch code both see it; Unity reports no touches without a touch
        /// screen.
        /// </summary>
        public static int touchCount => s_held || s_prevHeld ? 1 : 0;
        public static Touch GetTouch(int index)
        {
            if (index != 0 || touchCount == 0) throw new ArgumentException("Index out of bounds.");
            var phase = !s_held ? TouchPhase.Ended : !s_prevHeld ? TouchPhase.Began : s_pos != s_prevPos ? TouchPhase.Moved : TouchPhase.Stationary;
            return new Touch { position = s_pos, phase = phase };
        }
        public static bool GetKey(KeyCode key) => s_keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_keysDown.Contains(key);
        /// <summary>
        /// Only KeyCode enum names are parsed, ignoring case, and an unknown name gives false;
        /// Unity uses its own key names, such as "left shift", and throws for an unknown one.
        /// </summary>
        public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k);
    }
}
