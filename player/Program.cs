// The start: what the engine's player does with the game's scene. It creates the scene's one
// object (a GameObject holding GameApp), runs the AfterSceneLoad methods, then runs frames and
// takes commands from standard input, one a line (README: "Start"). With -scene NAME it loads that
// probe scene instead (README: "Probe scenes").
using System;
using RalbeLor;
using RalbeLor.MeshyTeam;
using RalbeLor.Pilot;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        EngineHost.Reset();
        int scene = Array.IndexOf(args, "-scene");
        if (scene < 0) new GameObject("GameApp").AddComponent<GameApp>();
        else LoadProbe(args[scene + 1]);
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

    // A probe scene's one object holds its probe, whose inspector fields are filled before it wakes,
    // with blank placeholders for the art: a model is a capsule with an Animator (no avatar, so not
    // humanoid), kept under an inactive holder as a prefab stays out of the scene; the team has the
    // three characters the probe's Walk phases are written for (MeshyTeamProbe.cs:136).
    static void LoadProbe(string name)
    {
        var assets = new GameObject("Assets");
        assets.SetActive(false);
        GameObject Model() { var m = GameObject.CreatePrimitive(PrimitiveType.Capsule); m.AddComponent<Animator>(); m.transform.SetParent(assets.transform, false); return m; }
        Material Surface() => new Material(Shader.Find("HDRP/Lit"));
        var scene = new GameObject(name);
        scene.SetActive(false);
        if (name == "MeshyPilotProbe")
        {
            var pilot = scene.AddComponent<MeshyPilotProbe>();
            pilot.Model = Model(); pilot.Controller = new RuntimeAnimatorController(); pilot.Surface = Surface();
        }
        else if (name == "MeshyTeamProbe")
            scene.AddComponent<MeshyTeamProbe>().Characters = Array.ConvertAll(new[] { "Capsule A", "Capsule B", "Capsule C" }, n =>
                new MeshyTeamProbe.Character { Name = n, Model = Model(), Controller = new RuntimeAnimatorController(), Surface = Surface() });
        else throw new ArgumentException("no scene " + name);
        scene.SetActive(true);
    }

    static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
}
