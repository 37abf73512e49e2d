// Stand-in for the CardsPlus add-on: its frame asset and the cyberpunk card effect that sets a card's font and frame.
using UnityEngine;
using UnityEngine.UI;

namespace CardsPlusPlugin
{
    public static class Assets
    {
        public static GameObject ElectricFrame;
    }
}

namespace CardsPlusPlugin.Cards.Cyberpunk
{
    public class CyberCardEffect : MonoBehaviour
    {
        public static readonly Color cyberGreen = new Color(0.2f, 1f, 0.4f);

        public void SetFont()
        {
            transform.GetChild(0).GetComponent<Text>().color = cyberGreen;
        }

        /// <summary>Puts a copy of the electric frame on the card's canvas, named after the card.</summary>
        public void CreateFrame()
        {
            var frame = new GameObject(Assets.ElectricFrame.name);
            frame.transform.SetParent(GetComponentInChildren<Canvas>().transform);
            frame.name = GetComponentInParent<CardInfo>().cardName + " Frame";
        }
    }
}
