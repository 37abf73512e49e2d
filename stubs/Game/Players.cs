// Stand-in for the game's player types (Assembly-CSharp): players, their data, input and character selection.
using System.Collections;
using System.Collections.Generic;
using InControl;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public int teamID;
    public CharacterData data;

    public void FullReset()
    {
        data.health = data.maxHealth;
        data.dead = false;
        data.currentCards.Clear();
    }
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();

    public Player GetPlayerWithID(int playerID) => players.Find(p => p != null && p.playerID == playerID);

    public void ResetCharacters()
    {
        CardBarHandler.instance.ResetCardBards();
        foreach (Player p in players) p.FullReset();
    }

    /// <summary>Moves a player to its spawn point at the end of the frame.</summary>
    public IEnumerator Move(Player player, Vector3 targetPos)
    {
        yield return new WaitForEndOfFrame();
        player.transform.position = targetPos;
    }
}

public class CharacterData : MonoBehaviour
{
    public Player player;
    public PlayerActions playerActions;
    public GeneralInput input;
    public WeaponHandler weaponHandler;
    public CharacterStatModifiers stats;
    public PlayerJump jump;
    public List<CardInfo> currentCards = new List<CardInfo>();
    public bool isPlaying;
    public bool dead;
    public float health = 100f;
    public float maxHealth = 100f;
    public float sinceGrounded;
    public Player lastSourceOfDamage;

    /// <summary>Hands the player to an AI, which drives it through a PlayerAPI.</summary>
    public void SetAI(PlayerAPI api = null)
    {
        api = api ?? gameObject.AddComponent<PlayerAPI>();
        api.player = player;
        api.data = this;
    }
}

public class PlayerActions
{
    public InputDevice Device { get; set; }
    public InputControl Down { get; set; } = new InputControl();
}

public class GeneralInput : MonoBehaviour
{
    public enum InputType { Keyboard, Controller, Either, Null }
    public InputType inputType;
    public bool controlledElseWhere;
    public bool jumpIsPressed;
    public bool jumpWasPressed;
    public Vector3 direction;
}

public class PlayerAPI : MonoBehaviour
{
    public Player player;
    public CharacterData data;

    public void Move(Vector2 direction)
    {
        data.input.direction = direction;
    }
}

public class PlayerJump : MonoBehaviour
{
    public int jumps;

    /// <summary>
    /// Only counts calls and ignores its arguments; the game's Jump also pushes the character up.
    /// </summary>
    public void Jump(bool forceJump = false, float multiplier = 1f) { jumps++; }
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float health = 1f;
    public float movementSpeed = 1f;
    public float jump = 1f;
    public float sizeMultiplier = 1f;
    public List<ReloadTigger> reloadTriggers = new List<ReloadTigger>();
}

public class HealthHandler : MonoBehaviour { }
public class Block : MonoBehaviour
{
    public List<GameObject> followers = new List<GameObject>();
}

public class Holdable : MonoBehaviour
{
    public int spriteLayer;
}

public class Holding : MonoBehaviour
{
    public Holdable holdable;
}

public class PlayerSkinHandler : MonoBehaviour
{
    public int spriteLayer;
}

public class SetPlayerSpriteLayer : MonoBehaviour
{
    /// <summary>Puts the player's skin and held weapon on the player's own sprite layer.</summary>
    private void Start()
    {
        int layer = GetComponentInParent<Player>().playerID + 1;
        GetComponentInParent<PlayerSkinHandler>().spriteLayer = layer;
        GetComponentInParent<Holding>().holdable.spriteLayer = layer;
    }
}

public class PlayerName : MonoBehaviour { }

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

public class Gun : MonoBehaviour
{
    public float damage = 1f;
    public float attackSpeed = 1f;
    public float projectielSimulatonSpeed = 1f;
    public float reloadTime = 1f;
    public float reloadTimeAdd;
    public int ammo;
    public int numberOfProjectiles = 1;
    public SoundShotModifier soundShotModifier;
    public SoundImpactModifier soundImpactModifier;
}

public class SoundShotModifier { public UnityEngine.Audio.AudioMixerGroup mixerGroup; }
public class SoundImpactModifier { public UnityEngine.Audio.AudioMixerGroup mixerGroup; }

public class EmpowerStopBlockObjectFollow : MonoBehaviour
{
    private void OnDestroy()
    {
        GetComponentInParent<Block>().followers.Remove(gameObject);
    }
}

public class ReloadTigger : MonoBehaviour
{
    private void OnDestroy()
    {
        GetComponentInParent<CharacterStatModifiers>().reloadTriggers.Remove(this);
    }
}

public class DuringReloadTrigger : MonoBehaviour
{
    public bool reloading;
    private Gun gunAmmo;

    private void Update()
    {
        reloading = gunAmmo.ammo <= 0;
    }
}

public class HoverEvent : MonoBehaviour { }

public class CharacterSelectionInstance : MonoBehaviour
{
    public Player currentPlayer;
    public bool isReady;
    public int currentlySelectedFace;
    private float counter;

    /// <summary>Reads the player's own controls to move between faces.</summary>
    private void Update()
    {
        if (currentPlayer.data.playerActions.Down.WasPressed) currentlySelectedFace++;
    }

    public void ReadyUp()
    {
        isReady = true;
    }
}

public class PlayerAIPhilip : MonoBehaviour { }
