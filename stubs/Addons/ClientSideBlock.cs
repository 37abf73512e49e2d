// Stand-in for the ClientSideBlock add-on: its Harmony postfix on ProjectileHit.Hit and the coroutine it starts.
using System.Collections;
using UnityEngine;

namespace ClientSideBlock
{
    public class ProjectileHitPatch
    {
        public static void Postfix(ProjectileHit __instance, HitInfo hit)
        {
            __instance.StartCoroutine(HitCoroutine(__instance, hit));
        }

        // The second member of the class, so the compiler names its iterator <HitCoroutine>d__1.
        private static IEnumerator HitCoroutine(ProjectileHit __instance, HitInfo hit)
        {
            yield return new WaitForEndOfFrame();
            if (hit.collider.GetComponent<Block>() != null) blocked++;
        }

        public static int blocked;
    }
}
