// Stand-in for Firebase's FirebaseApp and DependencyStatus: the dependencies are always available.
using System;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public static class FirebaseApp
    {
        public static DependencyCheck CheckAndFixDependenciesAsync() => new DependencyCheck(DependencyStatus.Available);
    }

    // The finished check; ContinueWith runs its continuation at once, on the caller's thread,
    // so the app's frames see the result in a fixed order.
    public sealed class DependencyCheck
    {
        public DependencyStatus Result { get; }

        public DependencyCheck(DependencyStatus result) { Result = result; }

        public void ContinueWith(Action<DependencyCheck> continuation) => continuation(this);
    }
}
