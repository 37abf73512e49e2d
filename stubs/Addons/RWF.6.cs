// Stand-in for the RWF add-on: its game mode's round and point starts.
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RWF.GameModes
{
    public class RWFGameMode : MonoBehaviour
    {
        /// <summary>Waits a moment before play resumes.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator DoRoundStart()
        {
            yield return new WaitForSecondsRealtime(1f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator DoPointStart()
        {
            yield return new WaitForSecondsRealtime(1f);
        }
    }
}
