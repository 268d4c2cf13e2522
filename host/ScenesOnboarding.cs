// The scene settings of the loading, logo, onboarding, permission and welcome-back views.
using UnityEngine;
using UView;

public static partial class Scenes
{
    static void OnboardingViews(ViewController views)
    {
    }
}
