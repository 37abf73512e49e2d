// Stand-in for the ModdingUtils add-on: its Harmony prefix on Player.FullReset.
namespace ModdingUtils.Patches
{
    public class PlayerPatchFullReset
    {
        public static int resets;

        /// <summary>Clears the death flag its effects leave, before the game resets the player.</summary>
        public static void Prefix(Player __instance)
        {
            __instance.data.dead = false;
            resets++;
        }
    }
}
