// The scene settings of the Earth-end quote, the star selfie and the end screen.
using UnityEngine;
using UView;

public static partial class Scenes
{
    static void EndViews(ViewController views)
    {
    }
}
