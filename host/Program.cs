// The host: plays Unity's part for the game's scripts (see README).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using StandIn;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// Plays Unity's part: registers the scenes, loads the welcome screen and runs the frame loop in
    /// real time, taking one command a line from standard input. Ends at the end of input, on
    /// "quit", or when the game quits.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Files the game reads by relative path (e.g. Assets/AccessiblePositions) lie beside the binaries.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Scenes.Register();
            SceneManager.LoadScene(Scenes.Welcome);
            Engine.Step();

            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Commands commands = new Commands(Console.Out);
            // Each argument is a command run before the input's, e.g. "set Hero._designerMode true".
            foreach (string arg in args) commands.Run(arg);
            while (!Engine.QuitRequested)
            {
                if (lines.TryTake(out string line, 15))
                {
                    if (!commands.Run(line)) break;
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
                Engine.Step();
            }
            Engine.Reset();
            return 0;
        }
    }
}
