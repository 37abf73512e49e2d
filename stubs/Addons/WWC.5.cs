// Stand-in for the WWC add-on: the follower that keeps its object on its player, held in a field.
using UnityEngine;

namespace WWC.UI
{
    public class FollowPlayer : MonoBehaviour
    {
        public Player player;

        private void Update()
        {
            transform.position = player.transform.position;
        }
    }
}
