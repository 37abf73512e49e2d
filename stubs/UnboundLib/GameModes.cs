// Stand-in for UnboundLib's game-mode manager: the current mode, its settings and its named hooks.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnboundLib.GameModes
{
    public class GameSettings : Dictionary<string, object> { }

    public interface IGameModeHandler
    {
        string Name { get; }
        GameSettings Settings { get; }
        void SetSettings(GameSettings settings);
    }
}

namespace UnboundLib.GameModes
{
    public static class GameModeManager
    {
        public static readonly Dictionary<string, IGameModeHandler> handlers = new Dictionary<string, IGameModeHandler>();
        static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> hooks = new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();
        static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> onceHooks = new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();

        public static IGameModeHandler CurrentHandler { get; private set; }
        public static string CurrentHandlerID { get; private set; }

        public static void SetGameMode(string gameMode)
        {
            CurrentHandlerID = gameMode;
            CurrentHandler = gameMode != null && handlers.TryGetValue(gameMode, out var handler) ? handler : null;
        }

        /// <summary>
        /// Keys are stored exactly as given and hooks run in the order added; UnboundLib lowercases
        /// hook keys and orders hooks by priority.
        /// </summary>
        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action) => Add(hooks, key, action);
        public static void AddOnceHook(string key, Func<IGameModeHandler, IEnumerator> action) => Add(onceHooks, key, action);

        /// <summary>Runs each hook of the key in turn, as the game mode does; once-hooks are then dropped.</summary>
        public static IEnumerator TriggerHook(string key)
        {
            var run = new List<Func<IGameModeHandler, IEnumerator>>();
            if (hooks.TryGetValue(key, out var list)) run.AddRange(list);
            if (onceHooks.TryGetValue(key, out var once)) { run.AddRange(once); onceHooks.Remove(key); }
            foreach (var hook in run) yield return hook(CurrentHandler);
        }

        static void Add(Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> table, string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (!table.TryGetValue(key, out var list)) table[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            list.Add(action);
        }
    }
}
