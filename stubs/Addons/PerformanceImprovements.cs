// Stand-in for the PerformanceImprovements add-on: its player particle setting and its card art cycling.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PerformanceImprovements
{
    public class PerformanceImprovements : MonoBehaviour
    {
        static bool disablePlayerParticles = true;
        GameObject[] arts;
        int currentArt;

        public static bool DisablePlayerParticles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return disablePlayerParticles; }
        }

        /// <summary>Hides the card art being shown and shows the next one.</summary>
        public void CycleArt()
        {
            arts[currentArt].SetActive(false);
            currentArt = (currentArt + 1) % arts.Length;
            arts[currentArt].SetActive(true);
        }
    }
}
