// Stand-in for the ModdingUtils add-on: its card helper that tells whether a card is in a category.
using System.Linq;

namespace ModdingUtils.Utils
{
    public class Cards
    {
        public static Cards instance { get; } = new Cards();

        public bool CardHasCategory(CardInfo card, CardCategory category)
        {
            return card.categories.Contains(category);
        }
    }
}
