// Stand-in for the game's card types (Assembly-CSharp): cards, categories, themes, the card choice and the card bar.
using System.Collections.Generic;
using UnityEngine;

public class CardCategory : Object { }

public class CardInfo : MonoBehaviour
{
    public string cardName = "";
    public CardCategory[] categories = new CardCategory[0];
    public CardCategory[] blacklistedCategories = new CardCategory[0];
    public CardInfo sourceCard;
}

public enum PickerType { Team, Player }

public class ApplyCardStats : MonoBehaviour
{
    /// <summary>Gives this card to the picker: every player of the team, or the one player.</summary>
    public void Pick(int pickerID, bool forcePick = false, PickerType pickerType = PickerType.Team)
    {
        // Only the card list changes; the game's Pick also applies the card's stats to the
        // players.
        foreach (Player p in PlayerManager.instance.players)
            if ((pickerType == PickerType.Team ? p.teamID : p.playerID) == pickerID) p.data.currentCards.Add(GetComponent<CardInfo>());
    }
}

public class CardThemeColor
{
    public enum CardThemeColorType { DestructiveRed, FirepowerYellow, DefensiveBlue, TechWhite, EvilPurple, PoisonGreen, NatureBrown, ColdBlue, MagicPink }
    public CardThemeColorType themeType;
    public Color targetColor;
    public Color bgColor;
}

public class CardChoice : MonoBehaviour
{
    public static CardChoice instance;
    public CardInfo[] cards = new CardInfo[0];
    public CardThemeColor[] cardThemes;
    public int pickrID = -1;

    public Color GetCardColor(CardThemeColor.CardThemeColorType colorType) => System.Array.Find(cardThemes, t => t.themeType == colorType).targetColor;
    public Color GetCardColor2(CardThemeColor.CardThemeColorType colorType) => System.Array.Find(cardThemes, t => t.themeType == colorType).bgColor;
}

public class CardBarHandler : MonoBehaviour
{
    public static CardBarHandler instance;
    public List<CardInfo> cards = new List<CardInfo>();

    /// <summary>
    /// The team id is ignored: cards go on one shared list, where the game keeps a bar per team.
    /// </summary>
    public void AddCard(int teamId, CardInfo card) { cards.Add(card); }
    public void ResetCardBards() { cards.Clear(); }
}
