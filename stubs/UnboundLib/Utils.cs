// Stand-in for UnboundLib's card manager and card-toggle menu: the card and category tables and the menu that lists the cards by category.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace UnboundLib.Utils
{
    public class Card
    {
        public string category;
        public CardInfo cardInfo;
        public bool enabled = true;

        public Card(string category, CardInfo cardInfo)
        {
            this.category = category;
            this.cardInfo = cardInfo;
        }
    }

    public static class CardManager
    {
        public static Dictionary<string, Card> cards = new Dictionary<string, Card>();
        public static List<string> categories = new List<string>();
        public static Dictionary<string, ConfigEntry<bool>> categoryBools = new Dictionary<string, ConfigEntry<bool>>();
        public static List<Action<CardInfo[]>> FirstStartCallbacks = new List<Action<CardInfo[]>>();

        public static CardInfo[] allCards => cards.Values.Select(c => c.cardInfo).ToArray();

        public static void DisableCard(CardInfo cardInfo, bool saved = true)
        {
            cards[cardInfo.cardName].enabled = false;
        }

        /// <summary>Lists each card's category, binds a toggle for each category, then tells the listeners the cards are ready.</summary>
        public static void FirstTimeStart()
        {
            foreach (Card card in cards.Values)
            {
                if (!categories.Contains(card.category)) categories.Add(card.category);
            }
            foreach (string category in categories)
            {
                categoryBools.Add(category, Unbound.BindConfig("Card categories", category, true));
            }
            foreach (Action<CardInfo[]> callback in FirstStartCallbacks) callback(allCards);
        }
    }
}

namespace UnboundLib.Utils.UI
{
    public class ToggleCardsMenuHandler : MonoBehaviour
    {
        public static ToggleCardsMenuHandler instance;
        public static GameObject cardMenuCanvas;
        public static bool menuOpenFromOutside;
        public static Dictionary<string, Transform> scrollViews = new Dictionary<string, Transform>();
        public static Dictionary<string, GameObject> cardObjs = new Dictionary<string, GameObject>();
        public Dictionary<string, List<GameObject>> cardObjectsInCategory = new Dictionary<string, List<GameObject>>();

        /// <summary>Builds one scroll view per category and one card object per card in its category's view.</summary>
        private void Start()
        {
            instance = this;
            cardObjectsInCategory.Clear();
            foreach (string category in CardManager.categories)
            {
                scrollViews.Add(category, new GameObject(category + " Scroll View").transform);
                cardObjectsInCategory.Add(category, new List<GameObject>());
            }
            foreach (Card card in CardManager.cards.Values)
            {
                var cardObj = new GameObject(card.cardInfo.cardName, typeof(RectTransform));
                cardObj.transform.SetParent(scrollViews[card.category]);
                cardObjs.Add(card.cardInfo.cardName, cardObj);
                cardObjectsInCategory[card.category].Add(cardObj);
                SetupCardVisuals(card.cardInfo, cardObj);
            }
        }

        /// <summary>Builds the menu card's visuals: its card, frame and rarity bar.</summary>
        public void SetupCardVisuals(CardInfo cardInfo, GameObject parent)
        {
            foreach (string part in new[] { " Card", " Frame", " Rarity" })
            {
                new GameObject(cardInfo.cardName + part).transform.SetParent(parent.transform);
            }
        }

        /// <summary>Sizes the rarity bar to show whether the card is on.</summary>
        public void UpdateVisualsCardObj(GameObject cardObject, bool? enabled = null)
        {
            RectTransform rarity = cardObject.transform.GetChild(2).GetComponent<RectTransform>();
            rarity.sizeDelta = enabled == false ? Vector2.zero : new Vector2(1, 0.1f);
        }
    }
}
