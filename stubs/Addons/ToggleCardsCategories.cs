// Stand-in for the ToggleCardsCategories add-on: the categories it has registered in the card menu.
using System.Collections.Generic;
using UnityEngine;

namespace ToggleCardsCategories
{
    public class ToggleCardsCategoriesManager : MonoBehaviour
    {
        public static ToggleCardsCategoriesManager instance { get; private set; }
        public List<string> registeredCategories = new List<string>();

        private void Awake()
        {
            instance = this;
        }
    }
}
