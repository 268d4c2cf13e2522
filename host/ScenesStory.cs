// The scene settings of the story's views: the timeline HUD, chapter titles, chapter selection and discover.
using UnityEngine;
using UView;

public static partial class Scenes
{
    static void StoryViews(ViewController views)
    {
    }
}
