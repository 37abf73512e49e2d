// Stand-in for the RarityLib add-on: the registry of card rarities by name.
using System;
using System.Collections.Generic;

namespace RarityLib.Utils
{
    public class Rarity
    {
        public string name;
        public float relativeRarity;
    }

    public class RarityException : Exception
    {
        public RarityException(string message) : base(message) { }
    }

    public static class RarityUtils
    {
        static readonly Dictionary<string, Rarity> rarities = new Dictionary<string, Rarity>();

        public static Rarity AddRarity(string name, float relativeRarity)
        {
            if (rarities.ContainsKey(name)) throw new RarityException($"Rarity {name} already exists");
            return rarities[name] = new Rarity { name = name, relativeRarity = relativeRarity };
        }

        public static Rarity GetRarity(string name)
        {
            return rarities.TryGetValue(name, out Rarity rarity) ? rarity : null;
        }
    }
}
