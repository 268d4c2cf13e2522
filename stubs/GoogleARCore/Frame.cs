// Stand-in for GoogleARCore's Frame: a camera frame with no image and a world with nothing to hit.
using System;
using UnityEngine;

namespace GoogleARCore
{
    [Flags]
    public enum TrackableHitFlags
    {
        None = 0,
        PlaneWithinPolygon = 1,
        PlaneWithinBounds = 2,
        FeaturePoint = 4,
    }

    public struct TrackableHit
    {
        public struct HitPose
        {
            public Vector3 position;
        }

        public HitPose Pose { get; }
    }

    public struct DisplayUvCoords
    {
        public Vector2 TopLeft, TopRight, BottomLeft, BottomRight;
    }

    public static class Frame
    {
        /// <summary>
        /// Never reports a hit and leaves hitResult at its default, whereas ARCore returns true
        /// when the ray meets a tracked trackable.
        /// </summary>
        public static bool Raycast(float x, float y, TrackableHitFlags filter, out TrackableHit hitResult)
        {
            hitResult = default;
            return false;
        }

        public static class CameraImage
        {
            private const float kFieldOfView = 60f;

            public static Texture Texture => null;

            public static DisplayUvCoords DisplayUvCoords => new DisplayUvCoords
            {
                TopLeft = new Vector2(0f, 1f), TopRight = new Vector2(1f, 1f),
                BottomLeft = new Vector2(0f, 0f), BottomRight = new Vector2(1f, 0f),
            };

            public static Matrix4x4 GetCameraProjectionMatrix(float nearClipping, float farClipping) =>
                Matrix4x4.Perspective(kFieldOfView, (float)Screen.width / Screen.height, nearClipping, farClipping);
        }
    }
}
