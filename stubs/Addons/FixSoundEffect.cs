// Stand-in for the FixSoundEffect component of the GearUpCards add-on: puts a gun's sounds in the SFX mixer group.
using UnityEngine;

public class FixSoundEffect : MonoBehaviour
{
    private void Awake()
    {
        Gun gun = GetComponent<Gun>();
        var sfx = SoundVolumeManager.instance.audioMixer.FindMatchingGroups("SFX")[0];
        gun.soundShotModifier.mixerGroup = sfx;
        gun.soundImpactModifier.mixerGroup = sfx;
    }
}
