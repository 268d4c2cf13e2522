// The interaction and label prefabs: what ViewInteraction, ViewLabel and LabelFactory instantiate.
using UnityEngine;
using UView;

public static partial class Scenes
{
    static void InteractionViews(ViewController views, ViewEventResponder responder)
    {
    }
}
