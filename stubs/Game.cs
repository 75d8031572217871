// Stand-in for the game the plug-in runs in (PerfectRandom.Sulfur.Core and its UI and Units
// parts): the game manager with its player, camera and living units, the fonts and languages,
// the HUD's colour and art, boss bars and unit frames. The host builds a level with StartLevel,
// SpawnNpc and BuildWall.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PerfectRandom.Sulfur.Core.Units;
using TMPro;
using UnityEngine;

namespace PerfectRandom.Sulfur.Core
{
    public enum GameState { MAINMENU, RUNNING, PAUSED }
    public enum LockStatePadlock { UiScreen, AbilityWheel }

    public static class SulfurConstants
    {
        public static readonly Color COLOR_SulfurYellow = new Color(0.96f, 0.82f, 0.25f, 1f);
    }

    /// <summary>A component that the game has one of; Instance is the latest awake one.</summary>
    public abstract class StaticInstance<T> : MonoBehaviour where T : StaticInstance<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake() { Instance = (T)this; }
    }

    public sealed class GameManager : StaticInstance<GameManager>
    {
        public const int WallLayer = 9;

        public GameState gameState = GameState.MAINMENU;
        public bool awaitingStartLevel = true;
        public List<Npc> aliveNpcs = new List<Npc>();
        public LayerMask enemyOcclusionLayers = 1 << WallLayer;
        public Camera currentCamera;
        public bool PlayerControllerLocked { get; set; }
        public PlayerScript PlayerScript { get; private set; }
        public Unit PlayerUnit { get; private set; }

        /// <summary>Puts the player at the origin, eyes 1.6 up and looking along +z, loads the HUD's art and runs.</summary>
        public void StartLevel()
        {
            var player = new GameObject("Player", typeof(Unit), typeof(PlayerScript), typeof(Camera));
            player.transform.position = new Vector3(0f, 1.6f, 0f);
            PlayerUnit = player.GetComponent<Unit>();
            PlayerScript = player.GetComponent<PlayerScript>();
            currentCamera = PlayerScript.playerCamera = player.GetComponent<Camera>();
            // The HUD's skull icon and its eye holes, as loaded sprites.
            foreach (string icon in new[] { "Icon_Skull", "Icon_Skull_Holes" })
            {
                Sprite.Create(new Texture2D(40, 48, TextureFormat.RGBA32, false), new Rect(0f, 0f, 40f, 48f), new Vector2(0.5f, 0.5f)).name = icon;
            }
            gameState = GameState.RUNNING;
            awaitingStartLevel = false;
        }

        /// <summary>A living enemy of the player's, standing at the point.</summary>
        public Npc SpawnNpc(string identifier, Vector3 at)
        {
            var npc = new GameObject(identifier, typeof(Npc)).GetComponent<Npc>();
            npc.transform.position = at;
            npc.team = 1;
            npc.unitSO = new UnitSO { name = identifier };
            aliveNpcs.Add(npc);
            return npc;
        }

        /// <summary>A box on the layer that hides enemies.</summary>
        public BoxCollider BuildWall(Vector3 centre, Vector3 size)
        {
            var wall = new GameObject("Wall", typeof(BoxCollider)) { layer = WallLayer };
            wall.transform.position = centre;
            BoxCollider box = wall.GetComponent<BoxCollider>();
            box.size = size;
            return box;
        }
    }

    public sealed class PlayerScript : MonoBehaviour
    {
        public Camera playerCamera;
        public readonly HashSet<LockStatePadlock> hudLocks = new HashSet<LockStatePadlock>();

        public bool HudHiddenBy(LockStatePadlock padlock) => hudLocks.Contains(padlock);
    }

    public sealed class AsyncAssetLoading : StaticInstance<AsyncAssetLoading>
    {
        public readonly TMP_FontAsset[] fontCache = new TMP_FontAsset[2];
        public string language = "en";
        private bool _fontsAsked;

        public event Action onLanguageChange;

        /// <summary>Empties the font cache, since the fonts are the old language's.</summary>
        public void SetLanguage(string code)
        {
            language = code;
            Array.Clear(fontCache, 0, fontCache.Length);
            onLanguageChange?.Invoke();
        }

        internal void AskForFonts() { _fontsAsked = true; }

        // Fonts that were asked for arrive on the next frame.
        private void Update()
        {
            if (!_fontsAsked)
            {
                return;
            }
            _fontsAsked = false;
            for (int i = 0; i < fontCache.Length; i++)
            {
                fontCache[i] = new TMP_FontAsset { name = language + " font " + i };
            }
        }
    }

    public static class FontLocalizer
    {
        public static void LoadFontCache() { StaticInstance<AsyncAssetLoading>.Instance.AskForFonts(); }
    }
}

namespace PerfectRandom.Sulfur.Core.UI
{
    public sealed class UIManager : StaticInstance<UIManager>
    {
        public Color CurrentUiColor { get; set; } = SulfurConstants.COLOR_SulfurYellow;
    }

    /// <summary>The game's own frame over a unit.</summary>
    public sealed class UnitFrame : MonoBehaviour { }

    public sealed class BossHealth : MonoBehaviour
    {
        public Unit unit;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Attach(Unit unit) { this.unit = unit; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Detach(Unit unit) { this.unit = null; }
    }
}

namespace PerfectRandom.Sulfur.Core.Units
{
    public enum UnitState { ALIVE, DEAD }

    /// <summary>A unit's data: its name in each language and its kind.</summary>
    public sealed class UnitSO : UnityEngine.Object
    {
        public readonly Dictionary<string, string> names = new Dictionary<string, string>();
        public bool isGhost;

        public string LocalizedIdentifier() =>
            names.TryGetValue(StaticInstance<AsyncAssetLoading>.Instance.language, out string shown) ? shown : name;
    }

    public sealed class UnitStats
    {
        public float maxHealth = 100f;
    }

    public class Unit : MonoBehaviour
    {
        public UnitSO unitSO;
        public UnitStats Stats = new UnitStats();
        public float health = 100f;
        public int team;
        public float aimHeight = 1.2f;

        public UnitState UnitState { get; set; } = UnitState.ALIVE;
        public bool IsAlive => UnitState == UnitState.ALIVE;
        public float normalizedHealth => health / Stats.maxHealth;

        public float GetCurrentHealth() => health;
        public bool IsHostileTo(Unit other) => team != other.team;
        public Vector3 GetPositionToAimAt() => transform.position + Vector3.up * aimHeight;

        public void TakeDamage(float amount)
        {
            health = Mathf.Max(0f, health - amount);
            if (health <= 0f)
            {
                UnitState = UnitState.DEAD;
            }
        }
    }

    public sealed class Npc : Unit
    {
        public bool IsProtectedNpc, IsCivilian, IsBoss, IsCharmed, isFoulAlly, isInvisible, HiddenMode;
        public bool Targetable = true;
        public Unit forcedCharmingOwner;
        public Renderer mainRenderer;
        public UI.UnitFrame unitFrame;
        private float unitOpacity = 1f;
        private float unitTargetOpacity = 1f;

        /// <summary>A ghost fades towards this opacity, two units a second.</summary>
        public void FadeTo(float opacity) { unitTargetOpacity = opacity; }

        private void Update() { unitOpacity = Mathf.MoveTowards(unitOpacity, unitTargetOpacity, 2f * Time.deltaTime); }
    }

    /// <summary>A sniper's behaviour; while hidden it has gone to ground.</summary>
    public sealed class Sniper : MonoBehaviour
    {
        public bool IsHidden { get; set; }
    }
}
