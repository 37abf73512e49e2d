// Stand-in for the WWC add-on: the plasma weapon's charge bar.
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
