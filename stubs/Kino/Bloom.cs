// Stand-in for Kino's Bloom image effect: keeps its settings, draws nothing.
using UnityEngine;

namespace Kino
{
    public class Bloom : MonoBehaviour
    {
        public float thresholdGamma = 0.8f;
        public float radius = 2.5f;
        public float intensity = 0.8f;
    }
}
