// Stand-in for the game's round and player classes the plug-in reads: PlayerControllerB (the
// player's state flags, camera, audio and name tag), StartOfRound (players, phase, fear, masks),
// TimeOfDay, RoundManager (spawned enemies, AI nodes, lights), SoundManager (ambient sounds),
// EnemyAI with DressGirlAI and MaskedPlayerEnemy, and QuickMenuManager (the pause menu).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dissonance;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff
{
    public partial class PlayerControllerB : NetworkBehaviour
    {
        public string playerUsername = "Player";
        public ulong playerSteamId;
        public ulong actualClientId;
        public ulong playerClientId;
        public bool isPlayerControlled;
        public bool isPlayerDead;
        public bool disconnectedMidGame;
        public bool isInsideFactory;
        public bool isClimbingLadder;
        public bool inSpecialInteractAnimation;
        public bool isCrouching;
        public bool isTypingChat;
        public bool inTerminalMenu;
        public bool inSpecialMenu;
        public bool disableMoveInput;
        public bool holdingWalkieTalkie;
        public bool criticallyInjured;
        public int health = 100;
        public int currentSuitID;
        public int currentFootstepSurfaceIndex;
        public EnemyAI inAnimationWithEnemy;
        public Camera gameplayCamera;
        public AudioSource movementAudio;
        public AudioSource currentVoiceChatAudioSource;
        public VoicePlayerState voicePlayerState;
        public GrabbableObject currentlyHeldObjectServer;
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public Canvas usernameCanvas;
        public TextMeshProUGUI usernameBillboardText;
        public Transform usernameBillboard;
        public SkinnedMeshRenderer thisPlayerModel;
        public QuickMenuManager quickMenuManager;

        /// <summary>True while this player holds a walkie and someone else speaks into another one.</summary>
        public bool PlayerIsHearingOthersThroughWalkieTalkie(PlayerControllerB playerScript)
        {
            if (!playerScript.holdingWalkieTalkie) return false;
            foreach (WalkieTalkie w in WalkieTalkie.allWalkieTalkies)
                if (w != null && w.clientIsHoldingAndSpeakingIntoThis && w != playerScript.currentlyHeldObjectServer) return true;
            return false;
        }
    }
}

public partial class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; set; }
    public PlayerControllerB localPlayerController;
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public int connectedPlayersAmount;
    public bool inShipPhase = true;
    public bool shipIsLeaving;
    public bool newGameIsLoading;
    public float fearLevel;
    public int collidersAndRoomMask = (1 << 0) | (1 << 8) | (1 << 9);
    public int walkableSurfacesMask = (1 << 0) | (1 << 8) | (1 << 9);
    public FootstepSurface[] footstepSurfaces = new FootstepSurface[0];
    public AllItemsList allItemsList;
    private void Awake() { Instance = this; }
}

public partial class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance { get; set; }
    public bool currentDayTimeStarted;
    public bool shipLeavingAlertCalled;
    private void Awake() { Instance = this; }
}

public partial class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; set; }
    public List<EnemyAI> SpawnedEnemies = new List<EnemyAI>();
    public GameObject[] insideAINodes = new GameObject[0];
    public List<Animator> allPoweredLightsAnimators = new List<Animator>();
    public bool powerOffPermanently;
    public bool dungeonCompletedGenerating;
    private void Awake() { Instance = this; }
}

public partial class SoundManager : NetworkBehaviour
{
    public static SoundManager Instance { get; set; }
    public AudioSource ambienceAudio;
    public AudioClip[] insideAmbience = new AudioClip[0];
    public AudioClip[] outsideAmbience = new AudioClip[0];
    private void Awake() { Instance = this; }

    /// <summary>Plays one ambient clip for where the local player is (inside or outside the facility).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayAmbientSound(bool syncedForAllPlayers = false, bool playInsanitySounds = false)
    {
        // Both arguments are ignored here, so nothing is synced to other players and no insanity
        // sounds are chosen; the game's method uses them.
        PlayerControllerB local = StartOfRound.Instance != null ? StartOfRound.Instance.localPlayerController : null;
        AudioClip[] clips = local != null && local.isInsideFactory ? insideAmbience : outsideAmbience;
        if (ambienceAudio != null && clips.Length > 0) ambienceAudio.PlayOneShot(clips[Random.Range(0, clips.Length)]);
    }
}

public partial class EnemyAI : NetworkBehaviour
{
    public bool isEnemyDead;
    public bool isOutside;
    public PlayerControllerB targetPlayer;
    public bool movingTowardsTargetPlayer;
}

public partial class DressGirlAI : EnemyAI
{
    public PlayerControllerB hauntingPlayer;
}

public partial class MaskedPlayerEnemy : EnemyAI { }

public partial class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;
    public void OpenQuickMenu() { isMenuOpen = true; }
    public void CloseQuickMenu() { isMenuOpen = false; }
}
