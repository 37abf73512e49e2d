// Stand-in for the CPCCore add-on: its Harmony postfixes on ProjectileHit.Hit and ProjectileHit.RPCA_DoHit.
using Photon.Pun;
using UnityEngine;

namespace CPCCore.Patches
{
    public class ProjectileHitPatchHit
    {
        public static float sizeOfLastHitter;

        /// <summary>Notes the size of the owner whose bullet hit a collider.</summary>
        public static void Postfix(ProjectileHit __instance, HitInfo hit)
        {
            if (hit.collider.gameObject.activeInHierarchy) sizeOfLastHitter = __instance.ownPlayer.data.stats.sizeMultiplier;
        }
    }

    public class ProjectileHitPatchRPCA_DoHit
    {
        public static GameObject hitObject;
        public static Collider2D hitCollider;

        /// <summary>Finds what the networked hit struck: a view's object or a map collider.</summary>
        public static void Postfix(int viewID, int colliderID)
        {
            if (viewID != -1) hitObject = PhotonNetwork.GetPhotonView(viewID).gameObject;
            if (colliderID != -1) hitCollider = MapManager.instance.currentMap.Map.GetComponentsInChildren<Collider2D>()[colliderID];
        }
    }
}
