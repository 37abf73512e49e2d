// Stand-in for the RootCore add-on: its Harmony postfixes on the card menu that sort the "Root" category's cards.
using UnboundLib.Utils.UI;
using UnityEngine;

namespace RootCore.Patches
{
    public class ToggleCardsMenuPatch
    {
        public static void Postfix(ToggleCardsMenuHandler __instance)
        {
            __instance.cardObjectsInCategory["Root"].Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        }
    }

    public class ToggleCardsMenuPatchNew
    {
        public static void Postfix(ToggleCardsMenuHandler __instance)
        {
            __instance.cardObjectsInCategory["Root"].Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        }
    }
}
