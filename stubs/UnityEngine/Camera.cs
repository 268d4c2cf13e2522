// Stand-in for UnityEngine.Camera: a perspective projection onto the 1080x1920 screen (no rendering here).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_all = new List<Camera>();
        Matrix4x4? _projection;

        public Camera() { s_all.Add(this); }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        /// <summary>
        /// The aspect is always the screen's width over its height and can't be set, while Unity's
        /// camera aspect can be assigned.
        /// </summary>
        public float aspect => Screen.width / (float)Screen.height;

        public static Camera main
        {
            get
            {
                s_all.RemoveAll(c => c._destroyed);
                foreach (var c in s_all) if (c._gameObject != null && c.enabled && c._gameObject.activeInHierarchy && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        public static Camera current => main;

        public Matrix4x4 projectionMatrix
        {
            get => _projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => _projection = value;
        }
        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var v = worldToCameraMatrix.MultiplyPoint3x4(p);
            var c = projectionMatrix * new Vector4(v.x, v.y, v.z, 1);
            float w = c.w == 0 ? 1e-6f : c.w;
            return new Vector3((c.x / w + 1) * 0.5f, (c.y / w + 1) * 0.5f, -v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            float x = 2 * pos.x / Screen.width - 1, y = 2 * pos.y / Screen.height - 1;
            var n = inv * new Vector4(x, y, -1, 1); var f = inv * new Vector4(x, y, 1, 1);
            var near = (Vector3)n / n.w; var far = (Vector3)f / f.w;
            return new Ray(near, far - near);
        }

        /// <summary>
        /// Only field of view, clip planes, culling mask, projection override, position and
        /// rotation are copied; Unity's CopyFrom copies all camera settings.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            cullingMask = other.cullingMask; _projection = other._projection;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }
        /// <summary>
        /// Both command buffer calls do nothing here, so nothing is attached to the camera; Unity
        /// runs an added buffer at the given camera event.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
    }
}
