// Stand-in for UView's ViewState and ViewDisplayMode (the view library is not available here).
namespace UView
{
    // Names the views compare against; names meaning the same state share a value.
    public enum ViewState
    {
        Hidden,
        Showing,
        Visible,
        Hiding,
        Preparing = Showing,
        Entering = Showing,
        FadingIn = Showing,
        Active = Visible,
        Show = Visible,
        Idle = Visible,
    }

    public enum ViewDisplayMode { Location, Overlay }
}
