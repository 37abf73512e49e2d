// Stand-in for the infinityStones add-on: the gauntlet visual of its stone cards.
using UnityEngine;

namespace infinityStones.Cards
{
    public class InfinityStone
    {
        public class GauntletVisualEffect : MonoBehaviour
        {
            public int stones;

            private void Start()
            {
                Player picker = PlayerManager.instance.GetPlayerWithID(CardChoice.instance.pickrID);
                stones = picker.data.currentCards.Count;
            }
        }
    }
}
