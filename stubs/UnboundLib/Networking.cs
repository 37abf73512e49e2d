// Stand-in for UnboundLib's networking manager: messages to the other clients of the room.
using System;
using System.Collections.Generic;

namespace UnboundLib.Networking
{
    public static class NetworkingManager
    {
        /// <summary>What went out to the others, as "Type.Method(args)"; the stand-in room has no other client to run it.</summary>
        public static readonly List<string> sent = new List<string>();

        public static void RPC_Others(Type targetType, string methodName, params object[] data)
        {
            sent.Add(targetType.Name + "." + methodName + "(" + string.Join(",", data) + ")");
        }
    }
}
