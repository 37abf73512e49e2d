// Stand-in for the stat-reveal add-on (RoundsMod): the text it shows for a stat change on a card.
namespace RoundsMod.Patches
{
    public static class StatCalculator
    {
        /// <summary>The stat's change as a whole signed percentage, or the added ammo or bullets; null when unchanged.</summary>
        public static string GetStatValue(string statName, Gun gun, CharacterStatModifiers charStats)
        {
            string lower = statName.ToLowerInvariant();
            if (lower.Contains("ammo")) return gun.ammo == 0 ? null : "+" + gun.ammo;
            if (lower.Contains("bullets")) return gun.numberOfProjectiles == 1 ? null : "+" + (gun.numberOfProjectiles - 1);
            float mult = lower.Contains("reload") ? gun.reloadTime
                : lower.Contains("damage") ? gun.damage
                : lower.Contains("health") ? charStats.health
                : 1f;
            int percent = (int)((mult - 1f) * 100f);
            if (percent == 0) return null;
            return (percent > 0 ? "+" : "") + percent + "%";
        }
    }
}
