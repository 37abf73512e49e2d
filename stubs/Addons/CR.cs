// Stand-in for the CosmicRounds add-on (CR): its projectile effects, each syncing then taking its owner.
using System;
using UnityEngine;

namespace CR.MonoBehaviors
{
    public class DroneMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class CloudMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class PulseMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class DriveMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class SunMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class MeteorMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class CometMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class AsteroidMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class ShootingStarMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class SatelliteMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class BeeMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class SquidMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class MoonMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<ProjectileHit>().ownPlayer;
        }
    }

    public class CareenMono : MonoBehaviour
    {
        public Player player;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            player = GetComponentInParent<RayHitReflect>().projHit.ownPlayer;
        }
    }

    public class MistletoeMono : MonoBehaviour
    {
        public ProjectileHit proj;
        public Player me;
        public Transform holder;

        private void Start()
        {
            GetComponent<SyncProjectile>().active = true;
            holder = proj.transform;
        }

        public HasToReturn DoHitEffect(HitInfo hit)
        {
            Player target = hit.collider.GetComponent<Player>();
            if (target != null && target != me) target.data.health -= 10f;
            return HasToReturn.canContinue;
        }
    }

    public class FireballMono : MonoBehaviour
    {
        public Player player;
        public ProjectileHit bullet;
        public MoveTransform move;

        private void Update()
        {
            move.velocity = new Vector3(move.velocity.x, move.velocity.y - player.data.currentCards.Count * Time.deltaTime);
        }
    }

    public class HolyFireMono : MonoBehaviour
    {
        public Player player;
        public ProjectileHit bullet;
        public MoveTransform move;

        private void Update()
        {
            move.velocity = new Vector3(move.velocity.x, move.velocity.y + player.data.currentCards.Count * Time.deltaTime);
        }
    }

    public class StarMono : MonoBehaviour
    {
        public int attacks;

        public void Attack(GameObject projectile)
        {
            Action strike = () =>
            {
                MoveTransform move = projectile.GetComponent<ProjectileHit>().GetComponentInParent<MoveTransform>();
                move.velocity = new Vector3(move.velocity.x * 2f, move.velocity.y * 2f);
                attacks++;
            };
            strike();
        }
    }
}
