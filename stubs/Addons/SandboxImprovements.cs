// Stand-in for the SandboxImprovements add-on: its card spawn menu, with the card visuals and canvas the fixes touch.
using System.Collections.Generic;
using UnityEngine;

namespace SandboxImprovements.Utilities
{
    public class CardSpawnMenuHandler : MonoBehaviour
    {
        public static GameObject cardMenuCanvas;
        public static Dictionary<string, Transform> ScrollViews = new Dictionary<string, Transform>();
        public static Dictionary<string, GameObject> cardObjs = new Dictionary<string, GameObject>();

        /// <summary>Builds the menu card's visuals: its card, frame and rarity bar.</summary>
        public void SetupCardVisuals(CardInfo cardInfo, GameObject parent)
        {
            foreach (string part in new[] { " Card", " Frame", " Rarity" })
            {
                new GameObject(cardInfo.cardName + part).transform.SetParent(parent.transform);
            }
        }

        /// <summary>Sizes the rarity bar to show whether the card can be spawned.</summary>
        public void UpdateVisualsCardObj(GameObject cardObject, bool? enabled = null)
        {
            RectTransform rarity = cardObject.transform.GetChild(2).GetComponent<RectTransform>();
            rarity.sizeDelta = enabled == false ? Vector2.zero : new Vector2(1, 0.1f);
        }
    }
}
