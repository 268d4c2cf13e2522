// Stand-in for the ScaleParticles helper (scales a particle system with its transform); the app only disables it.
using UnityEngine;

public class ScaleParticles : MonoBehaviour { }
