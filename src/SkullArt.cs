using System;
using UnityEngine;

namespace EnemyHealthBars
{
    /// <summary>
    /// The game's own skull icon and its eye holes, found among the loaded sprites, for the team
    /// marks to carry.
    /// </summary>
    internal static class SkullArt
    {
        private const string BoneName = "Icon_Skull";
        private const string HolesName = "Icon_Skull_Holes";
        private const float LookInterval = 1f;

        private static float _nextLook;
        private static bool _gaveUp;

        public static Sprite Bone { get; private set; }
        public static Sprite Holes { get; private set; }
        public static float Aspect { get; private set; } = 1f; // the bone's width over its height

        /// <summary>Looks for the sprites at most once a second, until both are found.</summary>
        public static void Tick()
        {
            if (_gaveUp || (Bone != null && Holes != null) || Time.unscaledTime < _nextLook)
            {
                return;
            }
            _nextLook = Time.unscaledTime + LookInterval;
            foreach (Sprite sprite in Resources.FindObjectsOfTypeAll<Sprite>())
            {
                if (sprite.name == BoneName)
                {
                    Bone = sprite;
                    Aspect = sprite.rect.width / sprite.rect.height;
                }
                else if (sprite.name == HolesName)
                {
                    Holes = sprite;
                }
            }
        }

        /// <summary>Stops looking for good; the marks show without the skull.</summary>
        public static void GiveUp(Exception error)
        {
            if (_gaveUp)
            {
                return;
            }
            _gaveUp = true;
            Plugin.Log.LogError("The skull art for team marks could not be found; marks show without it: " + error.Message);
        }
    }
}
