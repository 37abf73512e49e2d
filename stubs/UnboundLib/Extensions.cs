// Stand-in for UnboundLib's player extensions: the colour id each player is drawn with.
using System.Collections.Generic;

namespace UnboundLib.Extensions
{
    public static class PlayerExtensions
    {
        static readonly Dictionary<Player, int> colorIDs = new Dictionary<Player, int>();

        public static void AssignColorID(this Player instance, int colorID)
        {
            colorIDs[instance] = colorID;
        }

        public static int colorID(this Player instance) => colorIDs.TryGetValue(instance, out int id) ? id : instance.playerID;
    }
}
