// Stand-in for the EveryonePicks add-on: the simultaneous pick phase's state, its pick rows and its network messages.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;

namespace EveryonePicks
{
    public static class State
    {
        public static int phaseToken;
        public static bool phaseActive;
        public static readonly Dictionary<int, int> entitlements = new Dictionary<int, int>();
        public static readonly HashSet<string> locallyProduced = new HashSet<string>();
        /// <summary>Stored picks as "token|playerID|pickIndex|cardName", sessions done and statuses by player.</summary>
        public static readonly List<string> results = new List<string>();
        public static readonly Dictionary<int, int> sessionsDone = new Dictionary<int, int>();
        public static readonly Dictionary<int, bool> statuses = new Dictionary<int, bool>();
        public static readonly List<string> appliedRows = new List<string>();

        /// <summary>Offline every player is local; online, those whose view is this client's.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsLocalPlayer(Player p)
        {
            return PhotonNetwork.OfflineMode || p.GetComponent<PhotonView>().IsMine;
        }

        /// <summary>Starts the phase's pickers: each is entitled to one pick unless told otherwise.</summary>
        public static void SeedPickers(List<Player> order)
        {
            foreach (Player p in order)
                if (!entitlements.ContainsKey(p.playerID)) entitlements[p.playerID] = 1;
        }

        /// <summary>Takes a result row "playerID|turnIndex|x|cardName" into the phase.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyRow(string row)
        {
            appliedRows.Add(row);
        }

        public static void StoreResult(int token, int playerID, int pickIndex, string cardName, bool remote)
        {
            results.Add(token + "|" + playerID + "|" + pickIndex + "|" + cardName);
        }

        public static void StoreSessionDone(int token, int playerID, int picks)
        {
            sessionsDone[playerID] = picks;
        }

        public static void StoreStatus(int token, int playerID, int status, bool done, float timeLeft)
        {
            statuses[playerID] = done;
        }
    }

    /// <summary>The add-on's plugin, whose RPCA_Simul* messages go to the other clients.</summary>
    public class EveryonePicksPlugin { }
}
