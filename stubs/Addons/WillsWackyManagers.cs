// Stand-in for the WillsWackyManagers add-on: its curse manager, which decides whether a player may draw a curse card.
using System;
using System.Collections.Generic;
using ModdingUtils.Utils;
using UnityEngine;

namespace WillsWackyManagers.Utils
{
    public class CurseManager : MonoBehaviour
    {
        public static CurseManager instance;
        public static bool extremeDebugging = true;
        public CardCategory curseCategory { get; private set; }
        public CardCategory countAsCurseCategory { get; private set; }
        public Dictionary<Player, bool> canDrawCurses = new Dictionary<Player, bool>();

        private void Awake()
        {
            instance = this;
            curseCategory = new CardCategory { name = "Curse" };
            countAsCurseCategory = new CardCategory { name = "CountAsCurse" };
        }

        public bool CanDrawCursesCondition(Player player, CardInfo card)
        {
            if (extremeDebugging) Console.WriteLine($"[WWM] Can player {player.playerID} draw {card.cardName}?");
            if (!Cards.instance.CardHasCategory(card, curseCategory) && !Cards.instance.CardHasCategory(card, countAsCurseCategory)) return true;
            return canDrawCurses[player];
        }
    }
}
