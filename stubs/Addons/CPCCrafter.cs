// Stand-in for the CPCCrafter add-on: its Harmony prefix on ProjectileHit.Hit.
namespace CPCCrafter.Patches
{
    public class ProjHitPatch
    {
        public static int hits;

        /// <summary>Counts the hits on a living player.</summary>
        public static void Prefix(ProjectileHit __instance, HitInfo hit)
        {
            Player target = hit.collider.GetComponent<Player>();
            if (!target.data.dead) hits++;
        }
    }
}
