// Stand-in for UView's UViewEventListener namespace: named in `using` lines, nothing in it is used.
namespace UViewEventListener
{
    // A namespace reaches another assembly only through a type in it; this one is never used.
    internal static class NamespaceMarker { }
}
