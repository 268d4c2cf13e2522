// The scene "fullTimeline": the timeline, the factories and pools, with the prefabs they instantiate.
using UnityEngine;

public static partial class Scenes
{
    // The story's scene, loaded by the bootstrap once the bundles are in.
    public static void BuildTimeline()
    {
        new GameObject("Timeline").AddComponent<Timeline>();
    }
}
