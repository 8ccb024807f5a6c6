using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: plays the game from its first scene (or the scene named as the argument), running
/// frames in real time and carrying out one command per line of standard input. End of input, or
/// quit, ends the run.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var host = new GameHost();
        host.Start(args.Length > 0 ? args[0] : null);

        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        while (!host.Quit)
        {
            if (lines.TryTake(out string command))
            {
                if (command.Trim().Length > 0 && !command.TrimStart().StartsWith("#"))
                {
                    Console.Out.WriteLine("> " + command.Trim());
                    host.Execute(command);
                }
            }
            else if (lines.IsCompleted) break;
            else Engine.Frame();
        }
        return 0;
    }
}
