// Stand-in for the RarntyMenu add-on: its card-menu patches, which show each card by its rarity toggle.
using System;
using System.Collections.Generic;
using UnboundLib.Utils.UI;
using UnityEngine;

namespace RarntyMenu
{
    public class Patch
    {
        /// <summary>Whether each card's rarity is switched on, by card name.</summary>
        public static readonly Dictionary<string, bool> cardShown = new Dictionary<string, bool>();

        public static readonly Action<GameObject> showByRarity = cardObj => cardObj.SetActive(cardShown[cardObj.name]);

        public class ToggleCardsMenuHandlerStart
        {
            public static void Prefix(ToggleCardsMenuHandler __instance)
            {
                foreach (KeyValuePair<string, GameObject> pair in ToggleCardsMenuHandler.cardObjs) pair.Value.SetActive(cardShown[pair.Key]);
            }
        }
    }
}
