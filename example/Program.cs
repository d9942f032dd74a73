// The start: builds the main scene (or, with "hello", the hello scene), runs frames at about 60 a
// second and reads one command a line from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
    public static void Main(string[] args)
    {
        bool hello = args.Contains("hello");
        using Scene scene = hello ? Scene.BuildHello() : Scene.BuildMain(args.Contains("relay-only"));
        var lines = new BlockingCollection<string>();
        // Reads standard input on its own thread so a blocked ReadLine never stalls frames;
        // CompleteAdding at end of input lets the loop below notice it, and IsBackground means a
        // return from Main does not wait for this thread.
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        // busyUntil is the clock time before which no new command is taken; frames keep running
        // meanwhile, which is how wait and hold pass time in the scene.
        double busyUntil = 0, last = 0;
        KeyCode? heldKey = null;
        while (true)
        {
            // A held key is released first, so a command taken in the same pass already sees it
            // up.
            if (heldKey != null && clock.Elapsed.TotalSeconds >= busyUntil)
            {
                Engine.Release(heldKey.Value);
                heldKey = null;
            }
            // A line is taken only once any wait or hold has run out, so commands queued behind
            // "wait 2" run two seconds later.
            if (clock.Elapsed.TotalSeconds >= busyUntil && lines.TryTake(out string line))
            {
                string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                // A blank line restarts the loop at once, skipping the sleep and the frame.
                if (words.Length == 0) continue;
                string rest = words.Length > 1 ? words[1] : "";
                if (words[0] == "quit") return;
                try
                {
                    // The argument count a command needs is the number of '<' in its usage line:
                    // "spawn <viewer> <type> <#rrggbb>" has 3, so "spawn ann cat" gives 2 words
                    // and prints the usage instead of failing inside Command.
                    if (Usage.TryGetValue(words[0], out string usage) && rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length < usage.Count(c => c == '<'))
                        throw new FormatException();
                    if (words[0] == "wait") busyUntil = clock.Elapsed.TotalSeconds + double.Parse(rest);
                    else if (words[0] == "hold")
                    {
                        // heldKey is always null here, since a hold ends before the next command
                        // is taken; a bad number (FormatException) or unknown key name
                        // (ArgumentException) is thrown before the key is pressed.
                        string[] hold = rest.Split(' ');
                        double seconds = double.Parse(hold[1]);
                        heldKey = Enum.Parse<KeyCode>(hold[0]);
                        Engine.Press(heldKey.Value);
                        busyUntil = clock.Elapsed.TotalSeconds + seconds;
                    }
                    else if (!Command(scene, words[0], rest)) Console.WriteLine("unknown command: " + line);
                }
                catch (Exception e) when ((e is FormatException || e is ArgumentException) && Usage.ContainsKey(words[0]))
                {
                    Console.WriteLine("usage: " + Usage[words[0]]);
                }
            }
            else if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= busyUntil) return;
            // Sleeps until 1/60 s after the last frame: with last 1.000 and now 1.010 it sleeps 6
            // ms; when already late, Math.Max makes it 0.
            Thread.Sleep(Math.Max(0, (int)((last + 1 / 60.0 - clock.Elapsed.TotalSeconds) * 1000)));
            double now = clock.Elapsed.TotalSeconds;
            // Each frame gets the real time since the previous one, not a fixed 1/60.
            Engine.Frame((float)(now - last));
            last = now;
        }
    }

    /// <summary>The commands that take arguments: a missing or malformed one prints the line.</summary>
    static readonly Dictionary<string, string> Usage = new Dictionary<string, string>
    {
        ["wait"] = "wait <seconds>",
        ["hold"] = "hold <key> <seconds>",
        ["chat"] = "chat <viewer> <text>",
        ["spawn"] = "spawn <viewer> <type> <#rrggbb>",
        ["bits"] = "bits <viewer> <amount>",
        ["poo"] = "poo <viewer>",
    };

    /// <summary>
    /// Returns false only for an unknown command, so Main can say so.
    /// </summary>
    static bool Command(Scene scene, string command, string rest)
    {
        switch (command)
        {
            case "show": Console.Write(scene.Show()); break;
            case "click": Engine.Click(rest); break;
            case "twitch": Scene.Click(scene.TwitchTab); break;
            case "direct": Scene.Click(scene.DirectTab); break;
            case "type": scene.ChannelInput.text = rest; break;
            case "connect": Scene.Click(scene.ConnectButton); break;
            case "cancel": Scene.Click(scene.CancelButton); break;
            case "chat":
                // Split in two so the chat text keeps its spaces; "chat ann" posts empty text.
                string[] chat = rest.Split(' ', 2);
                scene.ChatServer.Post(chat[0], chat.Length > 1 ? chat[1] : "");
                break;
            case "spawn":
                string[] spawn = rest.Split(' ');
                scene.Overlay.SpawnAvatar(spawn[0], spawn[1], spawn[2]);
                break;
            case "bits":
                string[] bits = rest.Split(' ');
                scene.Overlay.SpawnBits(bits[0], int.Parse(bits[1]));
                break;
            case "poo": scene.Overlay.SpawnPoo(rest); break;
            case "drop": scene.Overlay.Drop(); break;
            case "dismiss":
                // Presses the first toast in child order as a pointer would; with no toast nothing
                // happens.
                var toast = scene.Toasts.FirstOrDefault();
                toast?.OnPointerDown(new PointerEventData());
                break;
            default: return false;
        }
        return true;
    }
}
