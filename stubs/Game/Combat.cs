// Stand-in for the game's combat types (Assembly-CSharp): projectiles, hits and explosions.
using Photon.Pun;
using UnityEngine;

public enum HasToReturn { canContinue, hasToReturn }

public class HitInfo
{
    public Collider2D collider;
    public Vector2 point;
    public Vector2 normal;
    public Transform transform;
}

public class MoveTransform : MonoBehaviour
{
    public Vector3 velocity;
}

public class SpawnedAttack : MonoBehaviour
{
    public Player spawner;
}

public class SyncProjectile : MonoBehaviour
{
    public bool active;
}

public class ProjectileHit : MonoBehaviour
{
    public Player ownPlayer;

    public void RPCA_DoHit(Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, int viewID = -1, int colliderID = -1, bool wasBlocked = false, bool critical = false) { }

    public void Hit(HitInfo hit, bool forceCall = false) { }

    public void AddPlayerToHeld(HealthHandler health) { }

    private void Update() { }
}

public class RayHitReflect : MonoBehaviour
{
    public MoveTransform move;
    public ProjectileHit projHit;

    public HasToReturn DoHitEffect(HitInfo hit)
    {
        return HasToReturn.canContinue;
    }
}

public class Explosion : MonoBehaviour
{
    private SpawnedAttack spawned;

    public void DoExplosionEffects(Collider2D hitCol, float rangeMultiplier, float distanceMultiplier) { }

    public void Explode() { }
}
