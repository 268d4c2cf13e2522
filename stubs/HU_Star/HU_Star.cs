// Stand-in for the HU_Star star shader component: keeps the values the app sets, draws nothing.
using UnityEngine;

public class HU_Star : MonoBehaviour
{
    public float _alpha = 1f;
    public Color _color = Color.white;
    public Color _color2 = Color.white;
    public Color _coronaColor = Color.white;
    public float prominenceAmount = 1f;

    private float _shrinkRatio;
    private bool _transparent;

    public void SetShrinkRatio(float ratio) => _shrinkRatio = ratio;

    public void UseTransparentMaterial(bool transparent) => _transparent = transparent;

    // Gives this star its own material copy in the real component; there are no materials here.
    public void MakeUniqueRunTime() { }
}
