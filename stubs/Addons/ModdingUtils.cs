// Stand-in for the ModdingUtils add-on: its Harmony prefix on Player.FullReset, the AI-minion mark on players, and its card helpers (category check, card assignment RPC).
using System.Linq;
using System.Runtime.CompilerServices;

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

namespace ModdingUtils.Extensions
{
    public class CharacterDataAdditionalData
    {
        public bool isAIMinion;
    }

    public static class CharacterDataExtension
    {
        static readonly ConditionalWeakTable<CharacterData, CharacterDataAdditionalData> table = new ConditionalWeakTable<CharacterData, CharacterDataAdditionalData>();

        public static CharacterDataAdditionalData GetAdditionalData(this CharacterData data) => table.GetOrCreateValue(data);
    }
}

namespace ModdingUtils.Utils
{
    public class Cards
    {
        public static Cards instance { get; } = new Cards();

        public bool CardHasCategory(CardInfo card, CardCategory category)
        {
            return card.categories.Contains(category);
        }

        /// <summary>Gives the player the card of the choice whose shown name is cardName; throws for a name it does not know.</summary>
        public static void RPCA_AssignCard(string cardName, int playerID, bool reassign, string twoLetterCode, float forceDisplay, float forceDisplayDelay, bool addToCardBar)
        {
            CardInfo card = CardChoice.instance.cards.First(c => c.cardName == cardName);
            Player player = PlayerManager.instance.GetPlayerWithID(playerID);
            player.data.currentCards.Add(card);
            if (addToCardBar) CardBarHandler.instance.AddCard(player.teamID, card);
        }
    }
}
