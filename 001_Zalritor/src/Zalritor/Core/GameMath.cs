/*
 * Damage and XP rules. armorCoef is a damage multiplier: 1 takes full damage, upgraded shields lower
 * it (to 0.1 at least) and 0 makes the entity immune. Damage amounts are negative health deltas.
 */
namespace Zalritor.Core.Math
{
    public static class DamageMath
    {
        public static float ApplyArmor(float dmg, float armorCoef) => dmg * (armorCoef > 0f ? armorCoef : 0f);
    }

    public static class XpMath
    {
        const int xpPerLevelAbove = 10;

        /// Extra kill XP for beating a higher-level player: 10 per level the victim is above the killer.
        public static int LevelDiffBonus(int killerLevel, int victimLevel)
            => victimLevel > killerLevel ? (victimLevel - killerLevel) * xpPerLevelAbove : 0;
    }
}
