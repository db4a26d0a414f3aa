using System;
using UnityEngine;

/// <summary>
/// The host example: `dotnet run --project host [-- SCENE] [--prefs FILE] [--api URL] [--memory MB]
/// [--vehicle N]`. Starts the server stand-in unless an API URL is given, builds the scenes, then
/// reads commands, one per line.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string scene = "Menu", prefs = "playerprefs.json", api = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
            else if (args[i] == "--api" && i + 1 < args.Length) api = args[++i];
            else if (args[i] == "--memory" && i + 1 < args.Length) SystemInfo.systemMemorySize = int.Parse(args[++i]);
            else if (args[i] == "--vehicle" && i + 1 < args.Length) Scenes.TestVehicle = int.Parse(args[++i]);
            else scene = args[i];
        }
        GameServer.Server server = HostGame.Start(scene, prefs, api);
        Console.WriteLine("Commands: frames N | tap PATH [METHOD] | press PATH | release PATH | slide PATH VALUE | key NAME | axis NAME VALUE | button NAME down|up | tilt X | pad NAME | frametime S | pause true|false | show | quit");
        string line;
        while (!Runtime.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            try { Console.Write(HostGame.Command(line)); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        }
        if (Runtime.QuitRequested) Console.WriteLine("The game quit.");
        server?.Stop();
        return 0;
    }
}
