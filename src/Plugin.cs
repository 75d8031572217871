using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace EnemyHealthBars
{
    /// <summary>The pictures a bar is drawn with.</summary>
    internal enum BarStyleId
    {
        Sulfur,
        Rounds,
        Ichor,
        Bone,
        Classic
    }

    /// <summary>Which enemies get a bar.</summary>
    internal enum BarDisplayMode
    {
        Damaged, // only while the player is hurting them
        Nearby   // every hostile enemy within MaxDistance
    }

    /// <summary>
    /// The start: BepInEx creates this, and it binds the settings, applies the Harmony patches
    /// and creates the health bar manager. Unloading it undoes all of that.
    /// </summary>
    [BepInPlugin(Guid, "Enemy Health Bars", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "EnemyHealthBars";

        internal static ManualLogSource Log;
        internal static ConfigEntry<BarDisplayMode> Mode;
        internal static ConfigEntry<BarStyleId> Style;
        internal static ConfigEntry<float> MaxDistance;
        internal static ConfigEntry<float> BarScale;
        internal static ConfigEntry<bool> ShowName;
        internal static ConfigEntry<bool> DebugLog;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            Mode = Config.Bind("General", "Mode", BarDisplayMode.Damaged,
                "Damaged: a bar over an enemy the player hurts. Nearby: a bar over every hostile enemy in range.");
            Style = Config.Bind("General", "Style", BarStyleId.Sulfur, "The bar's pictures: Sulfur, Rounds, Ichor, Bone or Classic.");
            MaxDistance = Config.Bind("General", "MaxDistance", 40f, "How far away an enemy still gets a bar (5 to 100).");
            BarScale = Config.Bind("General", "BarScale", 1f, "The bars' size (0.5 to 2).");
            ShowName = Config.Bind("General", "ShowName", true, "Show the enemy's name over its bar.");
            DebugLog = Config.Bind("General", "DebugLog", false, "Log each hurt enemy and each bar shown.");

            // BossBarTracker's postfixes note which units a boss bar shows.
            _harmony = new Harmony(Guid);
            _harmony.PatchAll();
            HealthBarManager.EnsureExists();
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchAll(Guid);
            HealthBarManager.Shutdown();
            BarStyle.Unload();
            BossBarTracker.Reset();
        }
    }
}
