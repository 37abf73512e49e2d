// Stand-in for the game's combat types (Assembly-CSharp): projectiles, hits and explosions.
using System.Collections.Generic;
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
    public float damage = 10f;
    public List<Player> heldPlayers = new List<Player>();

    /// <summary>Lands the hit on every client: the target with this view id (-1: none) takes the damage, and the projectile stops at the hit point.</summary>
    public void RPCA_DoHit(Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, int viewID = -1, int colliderID = -1, bool wasBlocked = false, bool critical = false)
    {
        if (viewID != -1) PhotonNetwork.GetPhotonView(viewID).GetComponent<CharacterData>().health -= damage;
        transform.position = hitPoint;
    }

    /// <summary>Sends the local hit on, with the view id of what was hit.</summary>
    public void Hit(HitInfo hit, bool forceCall = false)
    {
        PhotonView target = hit.transform != null ? hit.transform.GetComponent<PhotonView>() : null;
        RPCA_DoHit(hit.point, hit.normal, Vector2.zero, target != null ? target.ViewID : -1);
    }

    public void AddPlayerToHeld(HealthHandler health)
    {
        heldPlayers.Add(health.GetComponent<Player>());
    }

    /// <summary>A projectile whose owner died is removed.</summary>
    private void Update()
    {
        if (ownPlayer.data.dead) Destroy(gameObject);
    }
}

public class RayHitReflect : MonoBehaviour
{
    public MoveTransform move;
    public ProjectileHit projHit;

    /// <summary>Bounces the projectile off the surface hit: it goes to the hit point and its velocity is mirrored on the normal.</summary>
    public HasToReturn DoHitEffect(HitInfo hit)
    {
        if (hit.collider.GetComponent<Player>() != null) return HasToReturn.canContinue;
        Vector3 v = move.velocity;
        float d = 2f * (v.x * hit.normal.x + v.y * hit.normal.y);
        move.velocity = new Vector3(v.x - d * hit.normal.x, v.y - d * hit.normal.y, v.z);
        projHit.transform.position = hit.point;
        return HasToReturn.hasToReturn;
    }
}

public class Explosion : MonoBehaviour
{
    private SpawnedAttack spawned;
    public float damage = 25f;

    /// <summary>The character hit takes the damage, dealt by the explosion's spawner.</summary>
    public void DoExplosionEffects(Collider2D hitCol, float rangeMultiplier, float distanceMultiplier)
    {
        CharacterData target = hitCol.GetComponentInParent<CharacterData>();
        target.health -= damage * distanceMultiplier;
        target.lastSourceOfDamage = spawned.spawner;
    }

    /// <summary>There is no physics here: the blast reaches the colliders on and under the explosion.</summary>
    public void Explode()
    {
        foreach (Collider2D col in GetComponentsInChildren<Collider2D>()) DoExplosionEffects(col, 1f, 1f);
    }
}
