// Stand-in for the RoundsToggleEffectsMod add-on: the chromatic aberration toggle the fix guards.
using UnityEngine;

namespace RoundsToggleEffectsMod
{
    public class ToggleEffectsMod : MonoBehaviour
    {
        public static Object ChromaticAbberation { get; set; }
        public static int toggles;

        public static void OnChromaticAbberationToggled(bool value)
        {
            ChromaticAbberation.name = value ? "on" : "off";
            toggles++;
        }
    }
}
