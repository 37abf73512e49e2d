// Stand-in for the DeckCustomization add-on: its card theme colours and its page in the game-mode settings menu.
using System.Linq;
using UnityEngine;

namespace DeckCustomization
{
    public static class RarityUtils
    {
        public static Color GetThemeColor(CardThemeColor.CardThemeColorType theme)
        {
            return CardChoice.instance.cardThemes.First(t => t.themeType == theme).targetColor;
        }
    }

    public class DeckCustomization : MonoBehaviour
    {
        /// <summary>Adds its page to the menu, with one entry per card theme.</summary>
        public static void NewGUI(GameObject menu)
        {
            var page = new GameObject("Deck Customization");
            page.transform.SetParent(menu.transform);
            foreach (CardThemeColor theme in CardChoice.instance.cardThemes)
            {
                new GameObject(theme.themeType.ToString()).transform.SetParent(page.transform);
            }
        }
    }
}
