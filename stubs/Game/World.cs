// Stand-in for the game's round, map and menu types (Assembly-CSharp).
using System.Collections;
using InControl;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public bool battleOngoing;
}

public class TimeHandler : MonoBehaviour
{
    public float timeStop = 1f;
    public float gameOverTime = 1f;

    private void Update()
    {
        Time.timeScale = timeStop * gameOverTime;
    }
}

public class Map : MonoBehaviour { }

public class MapWrapper
{
    public Map Map;
}

public class MapManager : MonoBehaviour
{
    public static MapManager instance;
    public MapWrapper currentMap;
}

public class MapTransition : MonoBehaviour
{
    private void Start() { }

    /// <summary>Moves a map object by the given distance at the end of the frame.</summary>
    public IEnumerator Move(GameObject target, Vector3 distance)
    {
        yield return new WaitForEndOfFrame();
        target.transform.position += distance;
    }
}

public class PointVisualizer : MonoBehaviour
{
    public float timeToMove = 0.4f;
    public float timeToScale = 0.4f;
    public float timeBetween = 0.2f;

    private void Start() { }
}

public class PhotonMapObject : MonoBehaviour
{
    private bool photonSpawned;
}

public class SoundVolumeManager : MonoBehaviour
{
    public static SoundVolumeManager instance { get; set; }
    public AudioMixer audioMixer;
}

public class ListMenuPage : MonoBehaviour
{
    public void Open() { ListMenu.instance.selectedPage = this; }
}

public class ListMenu : MonoBehaviour
{
    public static ListMenu instance;
    public ListMenuPage selectedPage;
}

public class GoBack : MonoBehaviour
{
    public UnityEvent goBackEvent = new UnityEvent();
    public ListMenuPage target;

    /// <summary>A back press (a device's Action2 or Escape) goes back to the target page.</summary>
    private void Update()
    {
        if (InputManager.ActiveDevices.Exists(d => d.Action2.WasPressed) || Input.GetKeyDown(KeyCode.Escape))
        {
            goBackEvent.Invoke();
            target.Open();
        }
    }
}
