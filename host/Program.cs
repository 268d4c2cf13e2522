// The start of Big Bang AR on this machine: a console host that plays Unity's part.
// host [PREFERENCES_FOLDER] [--deny camera|location|gallery]... then commands on standard input.
using System;
using System.Collections.Generic;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        string prefs = Path.Combine(Environment.CurrentDirectory, "prefs");
        var denied = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--deny" && i + 1 < args.Length) denied.Add(args[++i]);
            else prefs = args[i];
        }
        App.Start(prefs, denied);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try { if (!App.Command(line, Console.Out)) break; }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is OverflowException || e is ArgumentException) { Console.WriteLine("[host] bad command: " + line); }
        }
        return 0;
    }
}
