// Stand-in for HarmonyX's six-argument Harmony.Patch, which the game's loader ships: hands on to Lib.Harmony's Patch.
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>The ilmanipulator has no Lib.Harmony counterpart and is not applied.</summary>
        public static MethodInfo Patch(this Harmony harmony, MethodBase original, HarmonyMethod prefix, HarmonyMethod postfix, HarmonyMethod transpiler, HarmonyMethod finalizer, HarmonyMethod ilmanipulator)
        {
            return harmony.Patch(original, prefix, postfix, transpiler, finalizer);
        }
    }
}
