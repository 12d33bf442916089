using System;
using System.IO;
using System.Linq;
using Rendavio;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelroLor;

namespace Example
{
    /// <summary>
    /// The start: plays the engine's part. The engine would load build scene 0 and run the components on
    /// its root objects; there are no scene files, so this builds the boot scene's root objects and runs
    /// frames through the stand-in's player loop until the game quits or the frame limit is reached.
    /// With --online, the stand-in game server runs in this process, the game is pointed at it by its
    /// GameServerUrl setting, and the player's login options (Login.conf) say online for this run.
    /// Usage: dotnet run --project example [--online] [frames]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool online = args.Contains("--online");
            string[] numbers = args.Where(a => a != "--online").ToArray();
            int frames = numbers.Length > 0 ? int.Parse(numbers[0]) : 300;
            string data = Application.persistentDataPath;
            Console.WriteLine("Game data in " + data + " (" + Directory.GetFiles(data).Length + " files before the start)");

            var server = new GameServer.GameServerStandIn();
            if (online)
            {
                Rendavio.Online.OnlineConfiguration.GameServerUrl = server.Start();
                Console.WriteLine("Stand-in game server at " + server.BaseUrl);
            }
            BootScene.Build();
            bool wasOnline = online && SaveLoginOnline(true);
            int ran = online ? RunInRealTime(frames) : PlayerLoop.Run(frames);
            if (online)
            {
                server.Stop();
                SaveLoginOnline(wasOnline);
            }

            Console.WriteLine("Ran " + ran + " frames, " + Time.time.ToString("0.00") + " s of game time; active scene: " + SceneManager.GetActiveScene().name);
            OnlineMainProcess onlineProcess = OnlineMainProcess.Instance;
            Console.WriteLine("Online: " + onlineProcess.IsOnline + (onlineProcess.IsOnline
                ? ", federated id " + OnlineMainProcess.GuildService.GetPlayerFederatedId()
                  + ", server time " + SingletonMonoBehaviour<MainProcess>.Instance.ServerTimeProvider.ServerTimeEstimation.ToString("u")
                : string.Empty));
            Console.WriteLine("Game data: " + string.Join(", ", Directory.GetFiles(data).Select(Path.GetFileName).OrderBy(f => f)));
            return 0;
        }

        /// <summary>Saves the player's login options, as the game keeps them, set to play online or not; returns the value they had.</summary>
        static bool SaveLoginOnline(bool online)
        {
            SaveManager saves = SingletonMonoBehaviour<SaveManager>.Instance;
            var loginOption = new LoginOption();
            saves.loadSavable(loginOption);
            bool was = loginOption.OnlineOption.Online;
            loginOption.OnlineOption.Online = online;
            saves.Save(loginOption, true);
            return was;
        }

        /// <summary>Frames with a few milliseconds between them, so the server's answers arrive while they run.</summary>
        static int RunInRealTime(int frames)
        {
            int ran = 0;
            while (ran < frames && !PlayerLoop.QuitRequested)
            {
                PlayerLoop.RunFrame();
                ran++;
                System.Threading.Thread.Sleep(5);
            }
            return ran;
        }
    }
}
