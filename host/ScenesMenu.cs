// The scene settings of the menu and its pages, and of the sound, voice-over and analytics controllers.
using UnityEngine;
using UView;

public static partial class Scenes
{
    static void MenuViews(ViewController views, GameObject controllers)
    {
    }
}
