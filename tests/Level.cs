/*
 * Base class for the tests. It loads the plug-in through the Chainloader with a fresh temporary
 * config directory and runs frames at a fixed 60 per second through StandIn.Step. Start must come
 * first in every test: it creates the game objects, loads the plug-in, routes its log into Log and
 * can start a level. Parts and Logged then read what was drawn and written, and Dispose unloads
 * the plug-in and resets the shared world.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using EnemyHealthBars;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.UI;
using PerfectRandom.Sulfur.Core.Units;
using UnityEngine;
using Xunit;

// The stand-ins are one static world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plug-in as the host does, with the given lines in its config file, and runs a level.</summary>
public abstract class Level : IDisposable
{
    protected readonly List<string> Log = new List<string>();
    protected GameObject Host;
    protected GameManager Game;

    protected void Start(string settings = "", bool startLevel = true)
    {
        // A new temporary directory per test means no earlier test's config is read; the settings
        // lines go under the [General] section.
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg"), "[General]\n" + settings);
        new GameObject("Game", typeof(GameManager), typeof(UIManager), typeof(AsyncAssetLoading));
        Host = Chainloader.Load(typeof(Plugin).Assembly.Location);
        // Each log event becomes a "Level: text" line that Logged counts by substring.
        Plugin.Log.LogEvent += (_, e) => Log.Add(e.Level + ": " + e.Data);
        Game = StaticInstance<GameManager>.Instance;
        if (startLevel)
        {
            Game.StartLevel();
        }
    }

    protected Npc Spawn(float z, float x = 0f, string name = "Grunt") => Game.SpawnNpc(name, new Vector3(x, 0f, z));

    protected static void Run(float seconds)
    {
        // Frames are 1/60 s long, so Run(0.5f) steps about 30 times.
        for (float t = 0f; t < seconds; t += 1f / 60f)
        {
            StandIn.Step();
        }
    }

    protected static void StepUntil(Func<bool> done)
    {
        // The loop stops after at most 60 frames, one second, even if done never holds; the assert
        // that follows then fails.
        for (int frame = 0; frame < 60 && !done(); frame++)
        {
            StandIn.Step();
        }
    }

    /// <summary>Every shown bar's part of that name: Back, Trail, Fill, Frame, Name, Mark, Skull...</summary>
    protected static List<Drawn> Parts(string part) => StandIn.Shown().Where(d => d.Name == part).ToList();

    protected int Logged(string text) => Log.Count(line => line.Contains(text));

    public void Dispose()
    {
        // Unloading, stepping once so the destroy happens, then resetting the world, the mark
        // source and the plug-in list keeps one test from leaking into the next.
        UnityEngine.Object.Destroy(Host);
        StandIn.Step();
        StandIn.Reset();
        HealthBarIntegration.SetMarkSource(null);
        Chainloader.PluginInfos.Clear();
    }
}
