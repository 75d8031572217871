/*
 * Drives the plug-in end to end. Each test loads it through Level.Start with a few config lines,
 * spawns Npc units with Spawn, and advances frames with Run, StandIn.Step or StepUntil. It then
 * checks the drawn bar parts returned by Parts and the log lines counted by Logged. The tests
 * cover loading and unloading, when a bar appears, trails and fading, the Nearby mode's range,
 * scale and cap, styles, exclusion rules, visibility and player locks, fonts, another mod's marks,
 * and error logging. Level.Dispose tears the shared world down between tests.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using EnemyHealthBars;
using HarmonyLib;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.UI;
using PerfectRandom.Sulfur.Core.Units;
using UnityEngine;
using Xunit;

/// <summary>Tests of the plug-in, each through the host and a running level.</summary>
public class HealthBarTests : Level
{
    [Fact]
    public void StartPatchesAndCreatesTheManagerAndUnloadingUndoesIt()
    {
        // With startLevel false no level is running, so the plug-in must already have patched and
        // built its manager, yet a hurt enemy gets no bar until Game.StartLevel is called.
        Start(startLevel: false);
        Assert.True(Harmony.HasAnyPatches(Plugin.Guid));
        Assert.Single(Resources.FindObjectsOfTypeAll<HealthBarManager>());
        Spawn(10f).TakeDamage(10f);
        Run(0.5f);
        Assert.Empty(StandIn.Shown());

        Game.StartLevel();
        Npc boss = Spawn(20f);
        new GameObject("Boss Bar", typeof(BossHealth)).GetComponent<BossHealth>().Attach(boss);
        Run(0.2f);
        Assert.True(BossBarTracker.Shows(boss));
        Assert.Contains(Resources.FindObjectsOfTypeAll<Sprite>(), s => s.name.StartsWith("EnemyHealthBars.Styles."));

        // Destroying Host unloads the plug-in, and one StandIn.Step lets the destroy take effect.
        // After that the patches, manager, style sprites and boss record must all be gone.
        UnityEngine.Object.Destroy(Host);
        StandIn.Step();
        Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
        Assert.Empty(Resources.FindObjectsOfTypeAll<HealthBarManager>());
        Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<Sprite>(), s => s.name.StartsWith("EnemyHealthBars.Styles."));
        Assert.False(BossBarTracker.Shows(boss));
    }

    [Fact]
    public void AHurtEnemyGetsABarWithATrailForSixSecondsThenFades()
    {
        Start();
        Npc hurt = Spawn(10f);
        // This unit starts hurt without taking a hit and still gets no bar in the default mode, so
        // only a hit seen by the plug-in shows one.
        Spawn(10f, 3f).health = 50f; // wounded before it was first seen
        Run(0.5f);
        Assert.Empty(StandIn.Shown());

        hurt.TakeDamage(40f);
        Run(0.4f);
        Drawn fill = Assert.Single(Parts("Fill"));
        // Spawned units have 100 health (elsewhere 25 damage logs 1 -> 0.75), so 40 damage leaves
        // 0.6, placed linearly between the two fill end values.
        Assert.Equal(0.018656716f + 0.6f * (0.98134327f - 0.018656716f), fill.Fill, 4);
        Assert.InRange(Parts("Trail")[0].Fill, fill.Fill + 0.05f, 0.98f); // falling from full health
        Assert.Equal("Grunt", Parts("Name")[0].Text);
        // One second later the trail has caught up with the fill.
        Run(1f);
        Assert.Equal(fill.Fill, Parts("Trail")[0].Fill, 4);
        hurt.health = 80f;
        Run(0.2f);
        Assert.True(Parts("Fill")[0].Fill > fill.Fill);
        Assert.Equal(Parts("Fill")[0].Fill, Parts("Trail")[0].Fill, 4); // healing snaps the trail up

        // 0.4 + 1 + 0.2 + 4.4 s adds up to 6 s since the hit, and the bar is still at full alpha.
        // It is mid-fade 0.4 s later and gone 0.45 s after that.
        Run(4.4f); // 6 s after the hit
        Assert.Equal(1f, Parts("Fill")[0].Alpha);
        Run(0.4f);
        Assert.InRange(Parts("Fill")[0].Alpha, 0.3f, 0.7f);
        Run(0.45f);
        Assert.Empty(StandIn.Shown());
        // DebugLog is off by default, so no line tagged [Bars] is written.
        Assert.Equal(0, Logged("[Bars]"));
    }

    [Fact]
    public void NearbyModeShowsHostilesInRangeScaledByDistanceAndSetting()
    {
        Start("Mode = Nearby\nMaxDistance = 500\nBarScale = 9\nShowName = false");
        Npc near = Spawn(5f, -1f);
        Spawn(98f, 10f);
        // The unit at x 10, z 98 is about 98.5 from the camera and in range, while this one is
        // beyond 100 and gets no bar, which leaves two backs.
        Spawn(102f);
        Run(0.5f);
        Assert.Empty(Parts("Name"));
        Drawn[] backs = Parts("Back").OrderByDescending(b => b.Size.x).ToArray();
        Assert.Equal(2, backs.Length);
        // MaxDistance is 100 at most and BarScale 2; bars shrink towards 0.65 at the limit.
        float Width(Vector3 at) => 134f * 2f * (1f - 0.35f * Vector3.Distance(new Vector3(0f, 1.6f, 0f), at + new Vector3(0f, 2.2f, 0f)) / 100f);
        // The near unit is about 5.04 from the camera, so its width is 268 * (1 - 0.35 * 0.0504),
        // about 263.3.
        Assert.Equal(Width(near.transform.position), backs[0].Size.x, 1);
        Assert.Equal(Width(new Vector3(10f, 0f, 98f)), backs[1].Size.x, 1);
    }

    [Theory]
    [InlineData("Rounds", 0.40447762f, true)]   // whole tenths: 0.31 shows as 0.4
    [InlineData("Ichor", 0.32739437f, false)]
    [InlineData("99", 0.31311476f, false)]      // no such style: Classic
    public void TheStyleSetsPicturesFillAndColours(string style, float fill, bool followsUi)
    {
        Start("Style = " + style);
        // The UI colour is set before the bar is built, and only Rounds is expected to tint its
        // frame with it; the other styles keep white.
        StaticInstance<UIManager>.Instance.CurrentUiColor = new Color(0.1f, 0.6f, 0.9f, 1f);
        Npc npc = Spawn(10f);
        Run(0.2f);
        // 69 damage leaves 0.31 of 100 health, and each style maps that fraction to its own fill
        // value.
        npc.TakeDamage(69f);
        Run(0.5f);
        string shown = style == "99" ? "Classic" : style;
        Assert.Equal("EnemyHealthBars.Styles." + shown + ".back.png", Parts("Back")[0].Picture);
        Assert.Equal(fill, Parts("Fill")[0].Fill, 4);
        Assert.Equal(followsUi ? new Color(0.1f, 0.6f, 0.9f, 1f) : Color.white, Parts("Frame")[0].Colour);
        // An unknown style name is logged once and falls back to Classic.
        Assert.Equal(style == "99" ? 1 : 0, Logged("Unknown bar style 99"));
    }

    [Fact]
    public void UnitsTheRulesExcludeGetNoBar()
    {
        Start();
        // Each rule applies one condition that must keep a unit barless; the last two give the
        // unit a unit frame or a separate body renderer.
        Action<Npc>[] excluded =
        {
            n => n.IsBoss = true, n => n.IsCivilian = true, n => n.IsProtectedNpc = true, n => n.team = 0,
            n => n.IsCharmed = true, n => n.forcedCharmingOwner = Game.PlayerUnit, n => n.isFoulAlly = true,
            n => n.UnitState = UnitState.DEAD, n => n.gameObject.SetActive(false), n => n.isInvisible = true,
            n => n.HiddenMode = true, n => n.Targetable = false, n => n.gameObject.AddComponent<Sniper>().IsHidden = true,
            n => n.FadeTo(0.3f), n => n.unitFrame = n.gameObject.AddComponent<UnitFrame>(),
            n => n.mainRenderer = new GameObject("Body", typeof(Renderer)).GetComponent<Renderer>(),
        };
        // Units are lined up two apart, from x -16 to 14, so each stands on screen at z 20.
        Npc[] units = excluded.Select((rule, i) => { Npc n = Spawn(20f, i * 2f - 16f, "Unit " + i); rule(n); return n; }).ToArray();
        units.Last().mainRenderer.gameObject.SetActive(false);
        Npc onBossBar = Spawn(20f, 16f, "On boss bar");
        var bossBar = new GameObject("Boss Bar", typeof(BossHealth)).GetComponent<BossHealth>();
        bossBar.Attach(onBossBar);
        Npc control = Spawn(20f, 18f, "Control");
        // A first look before the hits means each unit is known at full health when it is damaged.
        Run(0.2f);
        foreach (Npc unit in units.Append(onBossBar).Append(control))
        {
            unit.TakeDamage(10f);
        }
        Run(0.5f);
        // Of all the hurt units only the control gets a bar, because the 16 rules and the boss bar
        // each exclude theirs.
        Assert.Equal(new[] { "Control" }, Parts("Name").Select(n => n.Text));

        bossBar.Detach(control); // another unit: the record stays
        // Charming a unit that is already shown removes its bar.
        control.IsCharmed = true;
        Run(0.2f);
        Assert.Empty(Parts("Name"));
        // Detaching with null clears the boss bar's unit, so the unit hurt earlier now gets its
        // bar.
        bossBar.Detach(null);
        Run(0.2f);
        Assert.Equal(new[] { "On boss bar" }, Parts("Name").Select(n => n.Text));
    }

    [Fact]
    public void BarsShowOnlyOnScreenInSightAndWhileThePlayerPlays()
    {
        Start("Mode = Nearby");
        // This unit is behind the camera and the next is far off to the side; only the tall one
        // shows, pinned near the top edge.
        Spawn(-10f);
        Spawn(10f, 50f);
        Npc tall = Spawn(2f);
        tall.aimHeight = 2f; // its head is above the screen, its aim point on it
        Run(0.3f);
        Drawn pinned = Assert.Single(Parts("Back"));
        Assert.InRange(pinned.Centre.y, 1000f, 1080f);

        tall.transform.position = new Vector3(0f, 0f, 20f);
        BoxCollider wall = Game.BuildWall(new Vector3(0f, 2f, 10f), new Vector3(4f, 4f, 0.5f));
        Run(0.3f);
        Assert.Empty(StandIn.Shown());
        wall.enabled = false;
        // The sight check gets at most 60 frames to notice that the wall is gone.
        StepUntil(() => Parts("Back").Count == 1);
        Assert.InRange(Parts("Back")[0].Alpha, 0.01f, 0.99f); // fading in
        Run(0.3f);
        Assert.Equal(1f, Parts("Back")[0].Alpha);
        wall.enabled = true;
        // Re-enabling the wall starts a fade-out rather than a cut.
        StepUntil(() => Parts("Back")[0].Alpha < 1f);
        Run(0.3f);
        Assert.Empty(StandIn.Shown());
        wall.enabled = false;
        Run(0.5f);

        // Each lock must hide every bar within one frame, and its unlock must bring the single bar
        // back; a camera other than the player's counts as a lock.
        Camera xray = new GameObject("X-ray", typeof(Camera)).GetComponent<Camera>();
        (Action lockIt, Action unlock)[] locks =
        {
            (() => Game.gameState = GameState.PAUSED, () => Game.gameState = GameState.RUNNING),
            (() => Game.PlayerControllerLocked = true, () => Game.PlayerControllerLocked = false),
            (() => Game.PlayerUnit.UnitState = UnitState.DEAD, () => Game.PlayerUnit.UnitState = UnitState.ALIVE),
            (() => Game.PlayerScript.hudLocks.Add(LockStatePadlock.UiScreen), () => Game.PlayerScript.hudLocks.Clear()),
            (() => Game.PlayerScript.hudLocks.Add(LockStatePadlock.AbilityWheel), () => Game.PlayerScript.hudLocks.Clear()),
            (() => Game.currentCamera = xray, () => Game.currentCamera = Game.PlayerScript.playerCamera),
        };
        foreach ((Action lockIt, Action unlock) in locks)
        {
            lockIt();
            StandIn.Step();
            Assert.Empty(StandIn.Shown());
            unlock();
            StandIn.Step();
            Assert.Single(Parts("Back"));
        }
    }

    [Fact]
    public void ThirtyTwoBarsAtMostAndANearNewcomerTakesAFarOnesBar()
    {
        Start("Mode = Nearby");
        // Spawns 33 hostiles half a unit apart at z 30, one more than the cap.
        for (int i = 0; i < 33; i++)
        {
            Spawn(30f, i * 0.5f - 8f);
        }
        Run(0.5f);
        Assert.Equal(32, Parts("Back").Count);
        Spawn(28.5f, 0f, "Close by"); // not 3 units nearer than any: takes no bar
        Run(0.3f);
        Assert.DoesNotContain(Parts("Name"), n => n.Text == "Close by");
        // At z 5 the newcomer is far more than 3 units nearer than the shown bars, so it takes one
        // of them while the count stays 32.
        Spawn(5f, 0f, "Newcomer");
        Run(0.3f);
        Assert.Equal(32, Parts("Back").Count);
        Assert.Contains(Parts("Name"), n => n.Text == "Newcomer");
    }

    [Fact]
    public void NamesUseTheGameFontAndFollowALanguageChange()
    {
        Start("Mode = Nearby");
        Npc npc = Spawn(10f);
        // A German name is added for the later language switch.
        npc.unitSO.names["de"] = "Rüpel";
        Run(0.1f);
        Assert.Null(Parts("Name")[0].Font); // asked for; it arrives and is taken on the next try
        Run(1f);
        Assert.Equal(("Grunt", "en font 1"), (Parts("Name")[0].Text, Parts("Name")[0].Font));
        StaticInstance<AsyncAssetLoading>.Instance.SetLanguage("de");
        Run(2.1f); // the next try asks for the new font, the one after takes it
        Assert.Equal(("Rüpel", "de font 1"), (Parts("Name")[0].Text, Parts("Name")[0].Font));
    }

    [Fact]
    public void AnotherModsMarksShowOnBarsUntilItsSourceFails()
    {
        Start("Mode = Nearby");
        int marks = 2;
        // SetMarkSource is reached by name through reflection, and the source it is given returns
        // a mark count for each unit.
        var setter = AccessTools.Method("EnemyHealthBars.HealthBarIntegration:SetMarkSource");
        setter.Invoke(null, new object[] { new Func<object, int>(unit => marks) });
        Npc shown = Spawn(10f);
        Npc behind = Spawn(-10f);
        Run(0.3f);
        // Two marks pick the mark2 picture. The unit behind the camera has no bar, so it shows no
        // marks.
        Assert.Equal("EnemyHealthBars.Styles.Sulfur.mark2.png", Assert.Single(Parts("Mark")).Picture);
        Assert.Equal(new Color(0.11372549f, 0.23137255f, 0.20000000f, 1f), Assert.Single(Parts("Skull")).Colour);
        Assert.Equal(-4f, Parts("Skull")[0].Angle);
        Assert.True(HealthBarIntegration.IsShowingMarks(shown));
        Assert.False(HealthBarIntegration.IsShowingMarks(behind));

        marks = 7;
        // NotifyMarksChanged lets a single step show the new count; 7 shows the mark3 picture.
        HealthBarIntegration.NotifyMarksChanged();
        StandIn.Step();
        Assert.Equal("EnemyHealthBars.Styles.Sulfur.mark3.png", Parts("Mark")[0].Picture);

        // A source that throws turns marks off and is logged once, while the bar itself stays.
        setter.Invoke(null, new object[] { new Func<object, int>(unit => throw new InvalidOperationException("broken")) });
        Run(1f);
        Assert.Empty(Parts("Mark"));
        Assert.Single(Parts("Back"));
        Assert.False(HealthBarIntegration.IsShowingMarks(shown));
        Assert.Equal(1, Logged("Team marks are off"));
    }

    [Fact]
    public void AnotherHealthBarModIsWarnedAboutOnce()
    {
        // A plug-in registered as BattleImprove before Start triggers the warning, and a further
        // second of frames still leaves it logged only once.
        Chainloader.PluginInfos["BattleImprove"] = new PluginInfo();
        Start();
        Run(1f);
        Assert.Equal(1, Logged("Battle Improvements is installed"));
    }

    [Fact]
    public void DebugLogWritesHurtAndShowEvents()
    {
        // With DebugLog on, a hit writes a hurt line with the health before and after, and a show
        // line when the bar appears.
        Start("DebugLog = true");
        Npc npc = Spawn(10f);
        Run(0.2f);
        npc.TakeDamage(25f);
        Run(0.3f);
        Assert.Equal(1, Logged("[Bars] hurt Grunt 1 -> 0.75"));
        Assert.Equal(1, Logged("[Bars] show Grunt at 0.75"));
    }

    [Fact]
    public void AFailingFrameHidesTheBarsAndLogsAtMostEveryTenSeconds()
    {
        Start("Mode = Nearby");
        Npc npc = Spawn(10f);
        Run(0.3f);
        Assert.Single(Parts("Back"));
        // A null Stats makes every update fail, which hides all bars in that same step.
        npc.Stats = null;
        StandIn.Step();
        Assert.Empty(StandIn.Shown());
        // The failure repeats every frame but is logged only at the first failure and again once
        // 10 s have passed.
        Run(9.9f);
        Assert.Equal(1, Logged("Health bar update failed"));
        Run(0.2f);
        Assert.Equal(2, Logged("Health bar update failed"));
        // Restoring the stats brings the bar back on the next step.
        npc.Stats = new UnitStats();
        StandIn.Step();
        Assert.Single(Parts("Back"));
    }
}
