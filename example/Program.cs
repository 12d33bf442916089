using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// The start: plays the engine's part. The engine would load build scene 0 and run the components on
    /// its root objects; there are no scene files, so this builds the boot scene's root objects and runs
    /// frames through the stand-in's player loop until the game quits or the frame limit is reached.
    /// Usage: dotnet run --project example [frames]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
            string data = Application.persistentDataPath;
            Console.WriteLine("Game data in " + data + " (" + Directory.GetFiles(data).Length + " files before the start)");
            BootScene.Build();
            int ran = PlayerLoop.Run(frames);
            Console.WriteLine("Ran " + ran + " frames, " + Time.time.ToString("0.00") + " s of game time; active scene: " + SceneManager.GetActiveScene().name);
            Console.WriteLine("Game data: " + string.Join(", ", Directory.GetFiles(data).Select(Path.GetFileName).OrderBy(f => f)));
            return 0;
        }
    }
}
