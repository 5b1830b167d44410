using System;
using System.IO;

using BuildConfiguration;

using UnityEngine;

namespace Host
{
    /// <summary>
    /// The start: builds the game's scene, activates it and runs frames at a fixed step while it
    /// reads one command a line from standard input, or from the file named as its argument.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Application.version = BuildConfig.VERSION;
            var scene = new Scene();
            scene.Build();

            var commands = new Commands(scene, Console.Out);
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!commands.Run(line))
                    break;
            }
            scene.Quit();
            return 0;
        }
    }
}
