// The start: does what Unity does when it starts the game, and no more. It loads the first scene
// (GameScene) and runs frames in real time until Ctrl+C or --seconds N, printing the log.
//   --server <folder>  starts the game server's stand-in on a free 127.0.0.1 port with that folder of
//                      replies and points the client at it (else appdata.json's addresses are used)
//   --seconds N        stops after N seconds
// PlayerPrefs go to a temporary file, so that runs do not leak into each other.
using System;
using System.IO;
using GameCore.Common;

namespace Host
{
    static class Program
    {
        static int Main(string[] args)
        {
            string folder = null;
            float seconds = float.MaxValue;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--server")
                    folder = args[i + 1];
                else if (args[i] == "--seconds")
                    seconds = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
                else
                    return Usage();
            }
            if (args.Length % 2 != 0)
                return Usage();

            string prefs = Path.GetTempFileName();
            File.Delete(prefs);
            GameScene.UsePlayerPrefs(prefs);
            GameServer.Server server = null;
            if (folder != null)
            {
                server = GameScene.StartServer(folder);
                GameScene.Log("[host] server stand-in at " + server.Address + " with " + folder);
            }

            bool stopped = false;
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped = true; };

            GameScene scene = GameScene.Load();
            scene.RunRealTime(seconds, () => stopped);

            GameScene.Log("[host] stopped in state " + scene.CurrentState);
            if (scene.CurrentState == StateMachine.GameState.MainMenu)
                GameScene.Log("[host] the header shows: " + scene.Header());
            server?.Dispose();
            File.Delete(prefs);
            return 0;
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: Host [--server <replies folder>] [--seconds N]");
            return 2;
        }
    }
}
