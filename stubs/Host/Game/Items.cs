// Stand-in for the game's items and fixtures the effects reach: Item and AllItemsList (item types
// with their drop, grab and pocket sounds), GrabbableObject (held, pocketed, in use, battery),
// Battery, FlashlightItem (bulb and glow lights switched with the item), WalkieTalkie (listed in
// allWalkieTalkies while alive), DoorLock, AnimatedObjectTrigger (the door's audio pools),
// BreakerBox, OccludeAudio (muffling overrides) and FootstepSurface.
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;

public partial class Item : Object
{
    public string itemName;
    public bool isScrap;
    public GameObject spawnPrefab;
    public AudioClip dropSFX;
    public AudioClip grabSFX;
    public AudioClip pocketSFX;
}

public partial class AllItemsList : Object
{
    public List<Item> itemsList = new List<Item>();
}

public partial class Battery
{
    public bool empty;
    public float charge = 1f;
    public Battery(bool isEmpty, float newCharge) { empty = isEmpty; charge = newCharge; }
}

public partial class GrabbableObject : MonoBehaviour
{
    public Item itemProperties;
    public bool isInShipRoom;
    public bool isBeingUsed;
    public bool isHeld;
    public bool isPocketed;
    public Battery insertedBattery;
    public PlayerControllerB playerHeldBy;
}

public partial class FlashlightItem : GrabbableObject
{
    public static int globalFlashlightInterferenceLevel;
    public int flashlightInterferenceLevel;
    public Light flashlightBulb;
    public Light flashlightBulbGlow;
    public AudioSource flashlightAudio;
    public AudioClip flashlightFlicker;

    /// <summary>Turns the item on or off with its bulb and glow.</summary>
    public void SwitchFlashlight(bool on)
    {
        isBeingUsed = on;
        if (flashlightBulb != null) flashlightBulb.enabled = on;
        if (flashlightBulbGlow != null) flashlightBulbGlow.enabled = on;
    }
}

public partial class WalkieTalkie : GrabbableObject
{
    public static List<WalkieTalkie> allWalkieTalkies = new List<WalkieTalkie>();
    public AudioSource thisAudio;
    public AudioClip[] startTransmissionSFX;
    public AudioClip[] stopTransmissionSFX;
    public bool clientIsHoldingAndSpeakingIntoThis;

    private void Awake() { allWalkieTalkies.Add(this); }
    private void OnDestroy() { allWalkieTalkies.Remove(this); }
}

public partial class DoorLock : MonoBehaviour
{
    public bool isLocked;
    public bool hauntedDoor;
}

public partial class AnimatedObjectTrigger : MonoBehaviour
{
    public bool boolValue;
    public AudioSource thisAudioSource;
    public AudioClip[] boolFalseAudios;
    public AudioClip[] boolTrueAudios;
}

public partial class BreakerBox : MonoBehaviour
{
    public bool isPowerOn = true;
}

public partial class OccludeAudio : MonoBehaviour
{
    public bool overridingLowPass;
    public float lowPassOverride = 20000f;
    public bool useReverb;
}

public partial class FootstepSurface
{
    public string surfaceTag;
    public AudioClip[] clips;
}
