// Stand-in for the RoundsWithViewers add-on: its chat bot, which leaves the viewer's channel when destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoundsWithViewers
{
    public class TwitchBot
    {
        public readonly List<string> channels = new List<string>();

        public void LeaveChannel(string channel)
        {
            if (!channels.Remove(channel.ToLower())) throw new InvalidOperationException("not in channel " + channel);
        }
    }

    public class RWV : MonoBehaviour
    {
        public string TwitchUser;
        public TwitchBot Bot;

        private void OnDestroy()
        {
            Bot.LeaveChannel(TwitchUser);
        }
    }
}
