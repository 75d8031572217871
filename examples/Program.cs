// The host's part, as BepInEx and the game would do it: loads the plug-in through the stand-in
// chainloader, builds a small level in the stand-in game, lets the player hurt two enemies and
// the boss, and prints what the screen shows at a few moments. The settings are in BepInEx/config.
using System;
using System.IO;
using BepInEx.Bootstrap;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.UI;
using UnityEngine;

new GameObject("Game", typeof(GameManager), typeof(UIManager), typeof(AsyncAssetLoading));
Chainloader.Load(Path.Combine(AppContext.BaseDirectory, "EnemyHealthBars.dll"));

GameManager game = StaticInstance<GameManager>.Instance;
game.StartLevel();
var grunt = game.SpawnNpc("Grunt", new Vector3(-3f, 0f, 8f));
var gunner = game.SpawnNpc("Gunner", new Vector3(5f, 0f, 20f));
game.SpawnNpc("Stalker", new Vector3(-8f, 0f, 30f));
game.SpawnNpc("Lurker", new Vector3(0f, 0f, 16f));
game.BuildWall(new Vector3(0f, 2f, 12f), new Vector3(4f, 4f, 0.5f));
var trader = game.SpawnNpc("Trader", new Vector3(2f, 0f, 6f));
trader.IsCivilian = true;
trader.team = game.PlayerUnit.team;
var warden = game.SpawnNpc("Warden", new Vector3(0f, 0f, 35f));
warden.IsBoss = true;
new GameObject("Boss Bar", typeof(BossHealth)).GetComponent<BossHealth>().Attach(warden);

float clock = 0f;
void RunUntil(float seconds, string moment)
{
    for (; clock < seconds; clock += 1f / 60f)
    {
        StandIn.Step();
    }
    Console.WriteLine($"-- {seconds:F1} s: {moment}");
    foreach (Drawn drawn in StandIn.Shown())
    {
        Console.WriteLine("   " + drawn);
    }
}

RunUntil(1f, "the level runs");
grunt.TakeDamage(30f);
gunner.TakeDamage(70f);
warden.TakeDamage(10f);
RunUntil(1.5f, "the player hurt the grunt, the gunner and the warden");
RunUntil(3f, "the trails have caught up");
RunUntil(7.4f, "6.4 s after the hits: fading");
RunUntil(8f, "7 s after the hits");
