// Stand-in for the host: the Unity player. It loads the first scene (a GameObject with GameLauncher),
// runs the frame loop in real time and reads typed commands, one a line, from standard input.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using Server;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool published = Array.IndexOf(args, "--published") >= 0;
            int serverArg = Array.IndexOf(args, "--server");
            string server = serverArg >= 0 && serverArg + 1 < args.Length ? args[serverArg + 1] : null;
            ServerHost host = server == null ? ServerHost.Start() : null;
            Environment.SetEnvironmentVariable("SERVER_URL", server ?? host.Url);

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            LoadFirstScene(published);
            while (!EngineLoop.QuitRequested && !lines.IsCompleted)
            {
                if (!lines.TryTake(out string line))
                {
                    EngineLoop.RunRealtime(1f / 60f);
                    continue;
                }
                try
                {
                    if (!Execute(line))
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            host?.Dispose();
            return 0;
        }

        /// <summary>
        /// The first scene holds one GameObject with GameLauncher, whose inspector fields are set
        /// before it wakes.
        /// </summary>
        public static GameLauncher LoadFirstScene(bool published)
        {
            var go = new GameObject("GameLauncher");
            go.SetActive(false);
            GameLauncher launcher = go.AddComponent<GameLauncher>();
            launcher.isPublished = published;
            launcher.debugLevel = DebugLevel.All;
            go.SetActive(true);
            return launcher;
        }

        /// <summary>
        /// Runs one typed command; returns false on quit.
        /// </summary>
        static bool Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            string rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "quit":
                    return false;
                case "wait":
                    EngineLoop.RunRealtime(Number(rest));
                    break;
                case "screen":
                    Console.Write(ScreenCommands.Screen());
                    break;
                case "tap":
                    ScreenCommands.Tap(rest);
                    break;
                case "type":
                    string[] input = rest.Split(' ', 2);
                    ScreenCommands.Type(input[0], input.Length > 1 ? input[1] : "");
                    break;
                case "drag":
                    string[] drag = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    ScreenCommands.Drag(drag[0], Number(drag[1]), Number(drag[2]), Number(drag[3]), Number(drag[4]));
                    break;
                case "native":
                    string[] message = rest.Split(' ', 2);
                    AndroidBridge.Send(message[0], message.Length > 1 ? message[1] : "");
                    EngineLoop.Tick();
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
            Console.Out.Flush();
            return true;
        }

        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
