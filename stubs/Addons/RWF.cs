// Stand-in for the RWF add-on: the end-round follower and player spotlight, the private room's game settings and its game mode's round and point starts.
using System.Collections;
using System.Runtime.CompilerServices;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;

namespace RWF.UI
{
    /// <summary>Keeps its object on its player's position.</summary>
    public class FollowPlayer : MonoBehaviour
    {
        public Player player { get; set; }

        private void Update()
        {
            transform.position = player.transform.position;
        }
    }

    /// <summary>Darkens the screen behind the player in the spotlight and fades that shadow in and out.</summary>
    public static class PlayerSpotlight
    {
        public static GameObject BG { get; set; }

        /// <summary>The running fade: its length and its wait before it starts, as the fade reads them frame by frame.</summary>
        public static float fadeTime, fadeDelay;

        public static void SetShadowOpacity(float opacity)
        {
            BG.GetComponent<Image>().color = new Color(0, 0, 0, opacity);
        }

        public static void FadeIn(float time = 1f, float delay = 0f)
        {
            fadeTime = time;
            fadeDelay = delay;
        }

        public static void FadeOut(float time = 1f, float delay = 0f)
        {
            fadeTime = time;
            fadeDelay = delay;
        }
    }
}

namespace RWF
{
    /// <summary>The lobby of a private room: the chosen game mode and its header.</summary>
    public class PrivateRoomHandler : MonoBehaviour
    {
        public static PrivateRoomHandler instance;
        public Text gamemodeHeaderText;

        private void Awake()
        {
            instance = this;
        }

        public void SetGameSettings(string gameMode, GameSettings settings)
        {
            GameModeManager.SetGameMode(gameMode);
            GameModeManager.CurrentHandler.SetSettings(settings);
            instance.gamemodeHeaderText.text = GameModeManager.CurrentHandler.Name;
        }
    }
}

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
