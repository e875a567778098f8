// The start program: registers the game's three scenes, loads scene 0, runs the frame loop in real time and takes
// the player's typed commands, printing what the screen shows after each one.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        EngineLoop.Logged += message => Console.Error.WriteLine(message);
        StartGame();
        Console.WriteLine(ScreenPrinter.Print());

        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        while (!EngineLoop.QuitRequested)
        {
            if (lines.TryTake(out string line, 10))
            {
                Console.WriteLine("> " + line);
                if (!Commands.Execute(line)) break;
                if (!EngineLoop.QuitRequested) Console.WriteLine(ScreenPrinter.Print());
            }
            else if (lines.IsCompleted) break;
            else EngineLoop.RunFrame();
        }
        Console.WriteLine("Game closed.");
        return 0;
    }

    /// <summary>Seeds the random numbers from KINECTRIS_SEED, when it is set.</summary>
    public static void Seed()
    {
        if (int.TryParse(Environment.GetEnvironmentVariable("KINECTRIS_SEED"), out int seed)) UnityEngine.Random.InitState(seed);
    }

    /// <summary>Registers the scenes, loads scene 0 on this thread and runs 1.5 seconds of frames, in which the main
    /// menu comes up.</summary>
    public static void StartGame()
    {
        Seed();
        EngineLoop.RegisterScene("Bootstrap", BootstrapScene.Build);
        EngineLoop.RegisterScene("Main Menu", MainMenuScene.Build);
        EngineLoop.RegisterScene("Kinectris", GameScene.Build);
        EngineLoop.SetExecutionOrder(typeof(GameManager), -100);
        EngineLoop.Start();
        EngineLoop.RunFor(1.5f);
    }
}
