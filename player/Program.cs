// The start: what the engine's player does with the game's scene. It creates the scene's one
// object (a GameObject holding GameApp), runs the AfterSceneLoad methods, then runs frames and
// takes commands from standard input, one a line (README: "Start").
using System;
using RalbeLor;
using UnityEngine;

static class Program
{
    static int Main()
    {
        EngineHost.Reset();
        new GameObject("GameApp").AddComponent<GameApp>();
        EngineHost.RunAfterSceneLoad(typeof(GameApp).Assembly);
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', 2);
            string argument = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "": break;
                case "frames": for (int i = int.Parse(argument); i > 0 && !EngineHost.QuitRequested; i--) EngineHost.Frame(); break;
                case "press": EngineHost.SetKey(Key(argument), true); EngineHost.Frame(); EngineHost.SetKey(Key(argument), false); break;
                case "hold": EngineHost.SetKey(Key(argument), true); break;
                case "release": EngineHost.SetKey(Key(argument), false); break;
                case "click": if (!EngineHost.Click(argument)) Console.WriteLine("no button: " + argument); break;
                case "show": Console.Write(EngineHost.Show()); break;
                case "quit": Application.Quit(0); EngineHost.Frame(); return 0;
                default: Console.WriteLine("unknown command: " + line); break;
            }
        }
        while (!EngineHost.QuitRequested) EngineHost.Frame();
        return EngineHost.ExitCode;
    }

    static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
}
