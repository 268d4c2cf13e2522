// Stand-in for GoogleARCore's session component and its config asset (no ARCore device here).
using UnityEngine;

namespace GoogleARCore
{
    public class ARCoreSessionConfig : ScriptableObject { }

    /// <summary>
    /// Starts no session, unlike GoogleARCore's component, which runs one while enabled.
    /// </summary>
    public class ARCoreSession : MonoBehaviour
    {
        public ARCoreSessionConfig SessionConfig;
    }
}
