// Stand-in for the ZomC_Cards add-on: the effect it puts on a projectile.
using UnityEngine;

namespace ZomC_Cards.MonoBehaviours
{
    public class DoubleViEffect : MonoBehaviour
    {
        public Player owner;
        public int ownerCards;

        private void Start()
        {
            owner = transform.parent.GetComponent<ProjectileHit>().ownPlayer;
            ownerCards = owner.data.currentCards.Count;
        }
    }
}
