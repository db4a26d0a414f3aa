// Console entry of the game server stand-in: dotnet run --project stubs/GameServer -- PORT [MAPS_FOLDER]
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Server s = Server.Start(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? args[1] : FindMaps());
            Console.WriteLine(s.ApiUrl);
            ManualResetEventSlim done = new ManualResetEventSlim();
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; done.Set(); };
            new Thread(() => { while (Console.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
            done.Wait();
            s.Stop();
        }

        // src/Assets/Maps above the working or the app folder, else Assets/Maps in the app folder.
        private static string FindMaps()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string maps = Path.Combine(d.FullName, "src", "Assets", "Maps");
                    if (Directory.Exists(maps)) return maps;
                }
            }
            return Path.Combine(AppContext.BaseDirectory, "Assets", "Maps");
        }
    }
}
