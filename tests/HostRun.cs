using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Tests
{
    /// <summary>
    /// Starts the host as a player does, in its own process with its own data folder, types the
    /// commands and returns what it printed.
    /// </summary>
    public sealed class HostRun : IDisposable
    {
        public string DataPath { get; }

        public HostRun()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
        }

        /// <summary>
        /// Runs one start of the game with these commands; a later Play in the same HostRun is the
        /// next start of the same phone.
        /// </summary>
        public string Play(IDictionary<string, string> settings, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", "exec \"" + Path.Combine(AppContext.BaseDirectory, "host.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory
            };
            start.Environment["GAME_DATA_PATH"] = DataPath;
            start.Environment["GAME_STORAGE_ROOT"] = Path.Combine(DataPath, "storage");
            start.Environment["GAME_DEVICE_ID"] = "test-device";
            if (settings != null)
            {
                foreach (var setting in settings)
                    start.Environment[setting.Key] = setting.Value;
            }

            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                foreach (string command in commands)
                    process.StandardInput.WriteLine(command);
                process.StandardInput.Close();
                if (!process.WaitForExit(240000))
                {
                    process.Kill(true);
                    throw new TimeoutException("the host did not end:\n" + output.Result);
                }
                return output.Result + error.Result;
            }
        }

        public string Play(params string[] commands)
        {
            return Play(null, commands);
        }

        /// <summary>What each `show` printed, in order.</summary>
        public static List<string> Shown(string output)
        {
            return Regex.Matches(output, "> show\n(.*?)(?=\n> |$)", RegexOptions.Singleline).Select(m => m.Groups[1].Value).ToList();
        }

        /// <summary>The boards `show` printed, rank 8 first, ranks parted by '/'.</summary>
        public static List<string> Boards(string output)
        {
            return Regex.Matches(output, "8 (\\S{8})\n7 (\\S{8})\n6 (\\S{8})\n5 (\\S{8})\n4 (\\S{8})\n3 (\\S{8})\n2 (\\S{8})\n1 (\\S{8})\n")
                .Select(m => string.Join("/", Enumerable.Range(1, 8).Select(i => m.Groups[i].Value))).ToList();
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
