/*
 * Turns one text line into a single action on the scene or the engine host. The line is split on
 * whitespace and blank or '#' lines are skipped. Otherwise the line is echoed with "> " and
 * dispatched on its first word. Commands that end in `break` get one EngineHost.Frame()
 * afterwards; those that return directly do not. Parse errors and missing arguments are printed
 * with "? " and never stop the input loop.
 */
using System;
using System.Globalization;
using System.IO;

using UnityEngine;

namespace Host
{
    /// <summary>
    /// The player's commands, one a line; each runs on the scene and then lets a frame pass.
    /// </summary>
    public class Commands
    {
        private readonly Scene scene;
        private readonly TextWriter output;

        public Commands(Scene scene, TextWriter output)
        {
            this.scene = scene;
            this.output = output;
        }

        /// <summary>
        /// Runs one command line; returns false on quit.
        /// </summary>
        public bool Run(string line)
        {
            // A null separator array splits on any whitespace, and RemoveEmptyEntries drops the
            // gaps, so "  card   e2 " gives ["card", "e2"].
            var words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                return true;

            // The echo is rebuilt from the split words, so runs of spaces collapse to one.
            output.WriteLine("> " + string.Join(" ", words));
            try
            {
                // A missing argument shows up as IndexOutOfRangeException from words[n], a bad
                // number or switch word as FormatException. Both are reported and Run returns
                // true. Any other exception reaches the caller.
                return Execute(words);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                output.WriteLine("? " + e.Message);
                return true;
            }
        }

        private bool Execute(string[] words)
        {
            // Cases that return skip the trailing frame. Cases that break fall through to
            // EngineHost.Frame() below.
            switch (words[0])
            {
                case "quit":
                    return false;
                case "wait":
                    EngineHost.Run(Number(words[1]));
                    return true;
                case "show":
                    scene.Show(output);
                    return true;
                case "track":
                    scene.Track(words[1], OnOff(words[2]));
                    break;
                case "card":
                    // Three numbers give a world point: "card 0 0.5 -0.6" moves to (0, 0.5, -0.6).
                    // Otherwise the word is a square, with an optional height: "card e2" uses
                    // Scene.CARRY_HEIGHT, and "card e2 0.1" uses 0.1.
                    if (words.Length >= 4)
                        scene.MoveCard(new Vector3(Number(words[1]), Number(words[2]), Number(words[3])));
                    else
                        scene.MoveCardToSquare(words[1], words.Length > 2 ? Number(words[2]) : Scene.CARRY_HEIGHT);
                    return true;
                case "press":
                    scene.Press(words[1]);
                    return true;
                case "flip":
                    scene.Flip(words[1], OnOff(words[2]));
                    return true;
                case "tap":
                    if (words.Length > 1)
                        scene.TapButton(words[1]);
                    else
                        scene.TapScreen();
                    break;
                case "back":
                    scene.Back();
                    break;
                case "shake":
                    scene.Shake();
                    return true;
                case "pause":
                    // Pausing drops focus before pausing, and resuming below undoes the two in
                    // reverse order.
                    EngineHost.SendApplicationFocus(false);
                    EngineHost.SendApplicationPause(true);
                    break;
                case "resume":
                    EngineHost.SendApplicationPause(false);
                    EngineHost.SendApplicationFocus(true);
                    break;
                case "partner":
                    // "join" and "leave" map to "on" and "off". Any other word goes to OnOff
                    // unchanged, so only on, off, join or leave pass.
                    scene.Partner(OnOff(words[1] == "join" ? "on" : words[1] == "leave" ? "off" : words[1]));
                    break;
                case "ad":
                    // The throw expression rejects anything but watch or skip, and Run prints it
                    // as "? ad watch|skip".
                    scene.NextAd(words[1] == "watch" ? true : words[1] == "skip" ? false : throw new FormatException("ad watch|skip"));
                    break;
                case "checkip":
                    scene.CheckIp(OnOff(words[1]));
                    break;
                default:
                    output.WriteLine("? unknown command " + words[0]);
                    return true;
            }
            // Only commands that reach this point advance exactly one frame before the next line
            // is read.
            EngineHost.Frame();
            return true;
        }

        private static float Number(string word)
        {
            // With the invariant culture, the decimal separator is '.' whatever the machine's
            // locale is.
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        private static bool OnOff(string word)
        {
            if (word == "on")
                return true;
            if (word == "off")
                return false;
            throw new FormatException("on|off expected, not " + word);
        }
    }
}
