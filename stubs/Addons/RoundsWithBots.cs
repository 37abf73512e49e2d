// Stand-in for the RoundsWithBots add-on: bot marks, the bots manager, the bot card picker and the AI path and movement modules.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoundsWithBots.Extensions
{
    public class CharacterDataAdditionalData
    {
        public bool IsBot { get; set; }
    }

    public static class CharacterDataExtension
    {
        static readonly ConditionalWeakTable<CharacterData, CharacterDataAdditionalData> table = new ConditionalWeakTable<CharacterData, CharacterDataAdditionalData>();

        public static CharacterDataAdditionalData GetAdditionalData(this CharacterData data) => table.GetOrCreateValue(data);
    }
}

namespace RoundsWithBots.Handlers
{
    /// <summary>Holds the bots in the field botList or the property BotList, as versions of the add-on differ.</summary>
    public class BotsManager
    {
        public static BotsManager Instance { get; set; }
        public Player[] botList;
        public List<Player> BotList { get; set; }
    }

    public class CardPickerAI
    {
        /// <summary>Picks for the player at CardChoice.pickrID the cards it does not hold yet.</summary>
        public List<CardInfo> PickCard(List<CardInfo> cards)
        {
            Player picker = PlayerManager.instance.GetPlayerWithID(CardChoice.instance.pickrID);
            return cards.Where(c => !picker.data.currentCards.Contains(c)).Take(1).ToList();
        }
    }

    public class PickerAI
    {
        public CardPickerAI cardPickerAI = new CardPickerAI();
    }

    public class BotCardPickerHandler
    {
        public static BotCardPickerHandler Instance { get; set; }
        public PickerAI PickerAI = new PickerAI();

        /// <summary>The bot's own pick: its AI's choice from the cards on offer goes to the picker.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator AiPickCard()
        {
            List<CardInfo> chosen = PickerAI.cardPickerAI.PickCard(CardChoice.instance.cards.ToList());
            PlayerManager.instance.GetPlayerWithID(CardChoice.instance.pickrID).data.currentCards.AddRange(chosen);
            yield break;
        }
    }
}

namespace RoundsWithBots.AI
{
    public class AIModuleBase : MonoBehaviour
    {
        public PlayerAPI playerAPI;
    }
}

namespace RoundsWithBots.AI.Movement
{
    /// <summary>Finds paths over the map's navigation nodes, which stay null on a map that has none.</summary>
    public class AIPathfindModule : AI.AIModuleBase
    {
        public List<Vector2> nodes;
        public Vector2 target;
        public object TargetNode;

        private void Update()
        {
            List<Vector2> path = AttemptPathfindToTarget(target);
            TargetNode = path.Count > 0 ? (object)path[0] : null;
        }

        public List<Vector2> AttemptPathfindToTarget(Vector2 target)
        {
            return nodes.Where(n => Vector2.Distance(n, target) < Vector2.Distance(playerAPI.player.transform.position, target)).ToList();
        }
    }

    public class AIMovementModule : AI.AIModuleBase
    {
        public AIPathfindModule pathfindingHandler;
        public bool isJumping;

        /// <summary>Walks toward the path's next node; with no node the bot stands still.</summary>
        public void PathfindPlayer()
        {
            if (pathfindingHandler.TargetNode is Vector2 node)
                playerAPI.Move(new Vector2(Mathf.Sign(node.x - playerAPI.player.transform.position.x), 0));
        }
    }
}
