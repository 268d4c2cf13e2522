using System.Collections.Generic;
using Firebase;
using Firebase.Analytics;
using UnityEngine;

/// <summary>
///     This class handles all of our exported analytics which we need for Adobe Analytics.
///     Currently it loads the Firebase analytics library and sends information about screens the user visits as well as
///     any buttons they tap on inside the app.
///     In the future this class could be extended to support different types of events or more complex data that we can't
///     directly extract from the code.
/// </summary>
public class AnalyticsController : Singleton<AnalyticsController>
{
    private string _lastScreen;

    public bool IsLoaded { get; private set; }
    public bool IsAvailable { get; private set; }

    /// <summary>
    ///     Loads the Firebase analytics library and starts the process of connecting us to the online analytics service.
    /// </summary>
    public void Load()
    {
        // The continuation can run off the main thread, so the flags are only written here and
        // read elsewhere.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            var dependencyStatus = task.Result;

            // If the dependency check cannot be fixed then we need to disable analytics
            if (dependencyStatus == DependencyStatus.Available)
                IsAvailable = true;
            else
            {
                IsAvailable = false;
                Debug.LogError(string.Format("Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            }

            // Set in both branches so anything waiting on IsLoaded, such as BootstrapController,
            // stops waiting even when analytics is unavailable.
            IsLoaded = true;
        });
    }

    /// <summary>
    ///     Track an event based on a button bring pressed by the user. You can pass an optional info parameter to specify
    ///     more detail such as the index of an arrow tapped.
    /// </summary>
    public void TrackButton(string buttonName, string info = null)
    {
        // Calls made before Load finishes, or when dependencies are missing, are dropped without
        // logging.
        if (!IsAvailable)
            return;

        var eventName = "button";
        var data = new Dictionary<string, object>();
        data.Add("name", buttonName);
        // Info may be null; TrackEvent then sends it as an empty string.
        data.Add("info", info);

        TrackEvent(eventName, data);
    }

    /// <summary>
    ///     Track an event based on a URL bring pressed by the user.
    /// </summary>
    public void TrackLink(string linkName, string URL)
    {
        if (!IsAvailable)
            return;

        var eventName = "link";
        var data = new Dictionary<string, object>();
        data.Add("name", linkName);
        data.Add("target", URL);

        TrackEvent(eventName, data);
    }

    /// <summary>
    ///     Track a screen visit by the current user. All screens of the timeline should be considered due to the fact it's a
    ///     linear experience.
    ///     Future chapters would be linear in a traditional sense and track just one visit per chapter.
    /// </summary>
    public void TrackScreen(string screenName)
    {
        if (!IsAvailable)
            return;

        // Repeated reports of the same screen are sent once, until a different screen is tracked.
        if (screenName == _lastScreen)
            return;

        // The screen name is passed as both the screen name and the screen class.
        FirebaseAnalytics.SetCurrentScreen(screenName, screenName);
        _lastScreen = screenName;
    }

    /// <summary>
    ///     This function converts our dictionary into an array and then forwards onto Firebase to handle the actual logging of
    ///     events.
    /// </summary>
    public void TrackEvent(string eventName, Dictionary<string, object> data)
    {
        if (!IsAvailable)
            return;

        var i = 0;
        var arr = new Parameter[data.Count];
        // One Parameter per entry. Ints, floats and doubles keep their numeric type, other values
        // are sent as ToString and null as an empty string. For example, { name: "next", info:
        // null } gives two string parameters, with info empty.
        foreach (var pair in data)
        {
            if (pair.Value is int)
                arr[i] = new Parameter(pair.Key, (int) pair.Value);
            else if (pair.Value is float)
                arr[i] = new Parameter(pair.Key, (float) pair.Value);
            else if (pair.Value is double)
                arr[i] = new Parameter(pair.Key, (double) pair.Value);
            else if (pair.Value != null)
                arr[i] = new Parameter(pair.Key, pair.Value.ToString());
            else
                arr[i] = new Parameter(pair.Key, string.Empty);

            i++;
        }

        FirebaseAnalytics.LogEvent(eventName, arr);
    }
}
