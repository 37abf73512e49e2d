// Stand-in for the PCE add-on: its Harmony prefix on Player.FullReset and the super jump effect.
using UnityEngine;

namespace PCE.Patches
{
    public class PlayerPatchFullReset
    {
        public static int resets;

        /// <summary>Refills the player's health, before the game resets the player.</summary>
        public static void Prefix(Player __instance)
        {
            __instance.data.health = __instance.data.maxHealth;
            resets++;
        }
    }
}

namespace PCE.MonoBehaviours
{
    public class SuperJumpEffect : MonoBehaviour
    {
        public CharacterData data { get; set; }
        public Player player { get; set; }

        private void Update()
        {
            OnUpdate();
        }

        /// <summary>Pressing down makes the player jump.</summary>
        public void OnUpdate()
        {
            if (data.playerActions.Down.WasPressed)
            {
                player.data.jump.Jump(true, 2f);
            }
        }
    }
}
