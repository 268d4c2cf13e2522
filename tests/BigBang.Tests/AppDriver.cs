// Runs the app as the host joins it: a fresh preferences folder, the host's scenes, frames, clicks and the screen.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class AppDriver : IDisposable
{
    public readonly string Prefs;
    public readonly List<string> Log = new List<string>();

    public AppDriver(string prefs = null)
    {
        Prefs = prefs ?? Path.Combine(Path.GetTempPath(), "bigbang-test-" + Guid.NewGuid().ToString("N"));
        Application.logMessageReceived += Record;
    }

    void Record(string message, string stackTrace, LogType type) => Log.Add(type + ": " + message);

    // Starts the app from its boot scene, as the host does.
    public AppDriver Start(params string[] denied)
    {
        App.Start(Prefs, denied);
        return this;
    }

    public AppDriver Wait(float seconds)
    {
        App.Wait(seconds);
        return this;
    }

    public AppDriver Do(string command)
    {
        App.Command(command, TextWriter.Null);
        return this;
    }

    public string Screen => App.Screen();

    public IEnumerable<string> Errors => Log.FindAll(l => l.StartsWith("Error") || l.StartsWith("Exception"));

    public void Dispose()
    {
        Application.logMessageReceived -= Record;
        Player.Reset();
        Localisation.LocalisationController.instance.currentLanguage = "en";
        // the app's process ends: its static flags and event handlers start blank on the next start
        foreach (Type t in typeof(Timeline).Assembly.GetTypes())
            if (!t.ContainsGenericParameters)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    if (!f.IsInitOnly && !f.IsLiteral && (f.FieldType.IsPrimitive || typeof(Delegate).IsAssignableFrom(f.FieldType)))
                        f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
    }
}
