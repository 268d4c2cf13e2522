// Stand-in for Firebase Analytics: screens and events are logged, sent nowhere.
using System.Globalization;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        private readonly string _name;
        private readonly object _value;

        public Parameter(string name, long value) { _name = name; _value = value; }
        public Parameter(string name, double value) { _name = name; _value = value; }
        public Parameter(string name, string value) { _name = name; _value = value; }

        public override string ToString() => _name + "=" + System.Convert.ToString(_value, CultureInfo.InvariantCulture);
    }

    public static class FirebaseAnalytics
    {
        public static void SetCurrentScreen(string screenName, string screenClass) =>
            Debug.Log($"[Analytics] screen {screenName} ({screenClass})");

        public static void LogEvent(string name, params Parameter[] parameters) =>
            Debug.Log($"[Analytics] event {name} {string.Join(", ", (object[])parameters)}");
    }
}
