// Stand-in for the Root_Maps add-on: the map portals that carry players across the map.
using UnityEngine;

namespace Root_Maps.Scripts
{
    public class Portal : MonoBehaviour
    {
        /// <summary>True for the portal players come out of.</summary>
        public bool Exit;
    }
}
