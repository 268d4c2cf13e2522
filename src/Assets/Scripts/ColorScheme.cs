/*
 * Holds a colour palette as an editable asset. The CreateAssetMenu attribute adds a
 * Settings/ColorScheme entry to the editor's create menu. Each instance stores centre/edge colour
 * pairs for quarks, protons, neutrons and atoms, single colours for photons, electrons and blobs,
 * and gradients and numbered or phase-named colours for later stages.
 */
using UnityEngine;

/// <summary>
/// order = 1 sets where this entry sits among the other items in the same create menu.
/// </summary>
[CreateAssetMenuAttribute(fileName = "ColorScheme", menuName = "Settings/ColorScheme", order = 1)]

public class ColorScheme : ScriptableObject {

    /// <summary>
    /// A plain label with a default value; nothing in this class reads it.
    /// </summary>
    public string objectName = "New ColorScheme";


    // Quark gradient: red-> green-> blue
    public Color quarkColorCenter0 = Color.red;
    public Color quarkColorEdge0 = Color.red;
    public Color quarkColorCenter1 = Color.green;
    public Color quarkColorEdge1 = Color.green;
    public Color quarkColorCenter2 = Color.blue;
    public Color quarkColorEdge2 = Color.blue;


    // Proton: red; Neutron: white
    public Color protonColorCenter = Color.red;
    public Color protonColorEdge = Color.red;


    public Color neutronColorCenter = Color.white;
    public Color neutronColorEdge = Color.white;


    // Gauge Bosons
    public Color photonColor = Color.white;


    // Elerctrons
    public Color electronColor = Color.blue;
    public Color atomColorCenter = Color.white;
    public Color atomColorEdge = Color.white;

    // Blobs
    public Color blobDiffuseColor = Color.yellow;
    public Color blobSpecularColor = Color.yellow;


    // Background gradient.
    public Gradient backgroundGradient;

    // blob shader
    public Color glowColor0;
    /// <summary>
    /// These colours, like glowColor0 above, have no initializer. A new asset therefore starts them
    /// at Color's default of zero in every channel, which is fully transparent black, until they
    /// are set in the inspector.
    /// </summary>
    public Color glowColor1;
    public Color glowColor2;
    public Color blobColor0;
    public Color blobColor1;
    public Color blobColor2;
    public Color specColor0;
    public Color specColor1;
    public Color specColor2;

    public Gradient starOutsideColor;
    public Gradient starInsideColor;

    public Color secondGenColorInside;
    public Color secondGenColorOutside;
    public Color secondGenInitInnerColor;
    public Color secondGenInitOuterColor;
    public Color secondGenEndInnerColor;
    public Color secondGenEndOuterColor;
    public Color backgroundDuringParticlePhase;
    public Color backgroundAfterAtom;
    public Color backgroundAfterStar;
}
