// Stand-in for the DemonicPactPatch add-on: its Harmony prefix on Player.FullReset.
namespace DemonicPactPatch
{
    public class PlayerPatchFullReset
    {
        public static int resets;

        /// <summary>Restores the max health a pact took, before the game resets the player.</summary>
        public static void Prefix(Player __instance)
        {
            __instance.data.maxHealth = 100f;
            resets++;
        }
    }
}
