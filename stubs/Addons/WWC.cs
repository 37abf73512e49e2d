// Stand-in for the WWC add-on: the plasma weapon's charge bar and the follower that keeps its object on its player.
using UnityEngine;
using UnityEngine.UI;

namespace WWC.MonoBehaviours
{
    public class PlasmaWeapon_Mono : MonoBehaviour
    {
        public Gun gun;
        public Image chargeImage;
        public float charge;

        private void Update()
        {
            UpdateChargeBar();
        }

        private void UpdateChargeBar()
        {
            chargeImage.fillAmount = Mathf.Clamp(charge / gun.reloadTime, 0f, 1f);
        }
    }
}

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
