// Stand-in for the Gravity_Patch add-on: its Harmony prefix on Player.FullReset.
namespace Gravity_Patch
{
    public class Patch
    {
        public static int resets;

        /// <summary>Puts the player back on the ground, before the game resets the player.</summary>
        public static void Prefix(Player __instance)
        {
            __instance.data.sinceGrounded = 0f;
            resets++;
        }
    }
}
