// Stand-in for UnityEngine's rendering and animation components and the phone camera (no GPU: values are kept).
using System;

namespace UnityEngine
{
    // Renderer is a Component with its own 'enabled' in Unity (not a Behaviour).
    public class Renderer : Component
    {
        Material _shared;
        bool _instanced;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial
        {
            get => _shared ??= new Material { name = "Default-Material" };
            set { _shared = value; _instanced = false; }
        }
        // As Unity: the first read makes the renderer's own copy of its material.
        public Material material
        {
            get
            {
                if (!_instanced) { var m = new Material(sharedMaterial); m.name = sharedMaterial.name + " (Instance)"; _shared = m; _instanced = true; }
                return _shared;
            }
            set { _shared = value; _instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;
        public Mesh sharedMesh { get => _mesh ??= new Mesh { name = name }; set => _mesh = value; }
        public Mesh mesh { get => sharedMesh; set => _mesh = value; }
    }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; } = new RuntimeAnimatorController();
        public float speed { get; set; } = 1f;
        string stateName;
        float normalizedTime;
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            this.stateName = stateName; this.normalizedTime = normalizedTime;
            foreach (var c in runtimeAnimatorController?.animationClips ?? new AnimationClip[0])
                if (c != null && c.name == stateName)
                    foreach (var (path, active) in c.activeKeys) transform.Find(path)?.gameObject.SetActive(active);
        }
        public void StopPlayback() { }
        // Samples the animation (no visuals here); only moves the state's time.
        public void Update(float deltaTime)
        {
            float len = 0;
            foreach (var c in runtimeAnimatorController?.animationClips ?? new AnimationClip[0]) if (c != null && c.name == stateName) len = c.length;
            if (len > 0) normalizedTime += deltaTime * speed / len;
        }
    }

    public class AnimationState
    {
        public float speed { get; set; } = 1f;
        public float time { get; set; }
    }

    // Legacy Animation with its one clip: Play runs it for its length, advanced by frames at its state's speed.
    // Any state name reaches that clip's state (the clip names of the art are not known here).
    public class Animation : Behaviour
    {
        readonly AnimationState state = new AnimationState();
        public AnimationClip clip { get; set; } = new AnimationClip();
        public bool isPlaying { get; private set; }
        public AnimationState this[string name] => state;
        public bool Play() { if (clip == null) return false; state.time = 0; isPlaying = true; return true; }
        void Update()
        {
            if (!isPlaying) return;
            state.time += Time.deltaTime * state.speed;
            if (clip == null || state.time >= clip.length) isPlaying = false;
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    // A phone camera with no image: one front camera; 16x16 until playing, as Unity reports.
    public class WebCamTexture : Texture
    {
        readonly int reqW, reqH;
        public static WebCamDevice[] devices => new[] { new WebCamDevice { name = "Front Camera", isFrontFacing = true } };
        readonly string deviceName;
        public bool isPlaying { get; private set; }
        public WebCamTexture() : this("Front Camera", 640, 480, 30) { }
        public WebCamTexture(string deviceName) : this(deviceName, 640, 480, 30) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName; reqW = requestedWidth; reqH = requestedHeight; _width = _height = 16;
        }
        public void Play()
        {
            Debug.Log("WebCamTexture: Play " + deviceName + " " + reqW + "x" + reqH + " (no image)");
            isPlaying = true; _width = reqW; _height = reqH;
        }
        public void Stop()
        {
            Debug.Log("WebCamTexture: Stop " + deviceName);
            isPlaying = false;
        }
    }
}
