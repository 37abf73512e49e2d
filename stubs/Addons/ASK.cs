// Stand-in for the ASK add-on: its main class, which adds the "Call of Duty" rarity and gives it to its cards.
using RarityLib.Utils;
using UnityEngine;

namespace ASK
{
    public class Main : MonoBehaviour
    {
        public static Rarity CodRarity;
        public float cardRarity;

        private void Awake()
        {
            CodRarity = RarityUtils.AddRarity("Call of Duty", 0.3f);
        }

        private void Start()
        {
            cardRarity = CodRarity.relativeRarity;
        }
    }
}
