using PerfectRandom.Sulfur.Core.Units;
using UnityEngine;

namespace EnemyHealthBars
{
    /// <summary>
    /// One enemy the manager watches: what it last knew of its health, its timers and fade, and
    /// the bar it holds, if any.
    /// </summary>
    internal sealed class TrackedEnemy
    {
        // The bar sits this far above the aim point, over the enemy's head.
        private const float AboveAimPoint = 1f;

        public readonly Npc Npc;
        public readonly int Id;
        public readonly Sniper Sniper;     // the unit's sniper behaviour, or null if it has none
        public readonly bool IsGhost;      // the unit fades in and out

        public int SeenInScan;
        public float LastHealth;
        public float Trail;
        // Long ago, so a unit that was already wounded when first seen gets no bar until it is hurt.
        public float LastHurtTime = float.NegativeInfinity;
        public float Distance;
        public float Alpha;
        public float NextSightCheck;
        public bool InSight;
        public string Name;
        public int Marks;
        public int MarkDrawnFrame = int.MinValue;
        public HealthBarView View;

        public TrackedEnemy(Npc npc)
        {
            Npc = npc;
            Id = npc.GetInstanceID();
            Sniper = npc.GetComponent<Sniper>();
            IsGhost = npc.unitSO.isGhost;
            // Damage taken before the enemy was first seen is no hit; the trail falls from here.
            LastHealth = npc.normalizedHealth;
            Trail = LastHealth;
        }

        /// <summary>The world point above the enemy's head where its bar sits.</summary>
        public Vector3 Anchor()
        {
            return Npc.GetPositionToAimAt() + Vector3.up * AboveAimPoint;
        }
    }
}
