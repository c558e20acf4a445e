/*
 * Builds the scene pieces the plug-in's effects react to, and reports what those effects did.
 * AddEffectCommands registers one handler per command in the shared Commands table, and each
 * object it creates is stored in Named so the core set and move commands can reach it. Most
 * handlers write into Round, RoundManager.Instance or a player, so the round command (and player
 * for item commands) must come first. Sounds are logged the moment they start through the
 * AudioSource.Played hook, while fx sweeps the scene afterwards for lasting state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;

namespace IsolationHost
{
    /// <summary>
    /// What the effects need in the scene, and what they did. Commands:
    ///   wall NAME x y z sx sy sz               a box on the room layer (blocks sight)
    ///   floor x0 z0 x1 z1 y [TAG]              walkable NavMesh area with a floor box (tagged for footsteps)
    ///   node x y z                             an inside AI node
    ///   surface TAG                            a footstep surface with four step clips
    ///   door NAME x y z [locked] [haunted] [open]
    ///   light NAME x y z [noflicker] [off]     a powered light's animator
    ///   breaker on|off                         the level's breaker box
    ///   itemtype NAME [scrap]                  an item type with a drop sound (in the game's item list)
    ///   scrap NAME x y z [ship]                a spawned scrap item with a drop sound
    ///   carry PLAYER NAME [drop] [grab] [pocket]   puts an item with those sounds in a free slot (none: empties the slots)
    ///   flashlight PLAYER on|off               the player holds a flashlight, switched so
    ///   walkie PLAYER on|off|talk|quiet|flat|charged [pocket]   a walkie in the player's slots; talk = speaking into it, flat = a flat battery in
    ///   model PLAYER [nocanvas]                a player model to bake and a username canvas
    ///   fx                                     prints what sounds now, light triggers, flashlights, tags and figures
    /// Every sound a source starts is printed as it starts.
    /// </summary>
    public partial class Scenario
    {
        /// <summary>
        /// Layer given to every box Box creates, walls and floors alike.
        /// </summary>
        private const int RoomLayer = 8;
        /// <summary>
        /// Every node created so far; the whole list is copied into insideAINodes after each add,
        /// because that field is an array that gets replaced rather than appended to.
        /// </summary>
        private readonly List<GameObject> _nodes = new List<GameObject>();

        /// <summary>
        /// Runs from the constructor after the core commands are added, so a command registered
        /// here under a core name would replace the core one.
        /// </summary>
        partial void AddEffectCommands()
        {
            // "looping" is shown only for a looping source that was not started as a one-shot. The
            // distance is appended only once a round exists and a local player has been set.
            AudioSource.Played += (src, clip, vol, oneShot) =>
                Print(Stamp() + "sound " + clip.name + " at " + V(src.transform.position) + " vol " + F(vol) + (src.loop && !oneShot ? " looping" : "")
                    + (Round != null && Round.localPlayerController != null ? " (" + F(Vector3.Distance(src.transform.position, Round.localPlayerController.transform.position)) + " m away)" : ""));
            // a[0] is the name, a[1..3] the centre and a[4..6] the full size. Box centres the
            // collider on the given point.
            Commands["wall"] = a => Box(a[0], Vec(a, 1), Vec(a, 4), "Untagged");
            Commands["floor"] = a =>
            {
                // Both corners share this height, so the walkable area is flat.
                float y = Num(a[4]);
                Vector3 lo = new Vector3(Num(a[0]), y, Num(a[1])), hi = new Vector3(Num(a[2]), y, Num(a[3]));
                NavMesh.AddArea(lo, hi);
                // The 0.2-high box is lowered by 0.1 so its top face lies at y. For "floor 0 0 10
                // 4 0 Metal", the centre is (5, -0.1, 2) and the size is (10, 0.2, 4). Math.Abs
                // lets the corners come in either order. Every floor is stored in Named as
                // "floor", so only the latest one can be reached by name.
                Box("floor", (lo + hi) / 2f - new Vector3(0f, 0.1f, 0f), new Vector3(Math.Abs(hi.x - lo.x), 0.2f, Math.Abs(hi.z - lo.z)), a.Length > 5 ? a[5] : "Untagged");
            };
            Commands["node"] = a =>
            {
                var go = new GameObject("AINode");
                go.transform.position = Vec(a, 0);
                _nodes.Add(go);
                // Needs the round command first, because it goes through RoundManager.Instance.
                RoundManager.Instance.insideAINodes = _nodes.ToArray();
            };
            Commands["surface"] = a =>
            {
                // Four clips named TAG-step1 to TAG-step4, each 0.3 s long.
                var s = new FootstepSurface { surfaceTag = a[0], clips = Enumerable.Range(1, 4).Select(i => Clip(a[0] + "-step" + i, 0.3f)).ToArray() };
                // Append builds a new array, which is stored back so earlier surfaces are kept.
                Round.footstepSurfaces = Round.footstepSurfaces.Append(s).ToArray();
            };
            Commands["door"] = a =>
            {
                var go = new GameObject("Door " + a[0]);
                go.transform.position = Vec(a, 1);
                var dl = go.AddComponent<DoorLock>();
                // Flags are found with Contains anywhere in the arguments, so their order does not
                // matter.
                dl.isLocked = a.Contains("locked");
                dl.hauntedDoor = a.Contains("haunted");
                var trig = go.AddComponent<AnimatedObjectTrigger>();
                trig.thisAudioSource = go.AddComponent<AudioSource>();
                trig.thisAudioSource.spatialBlend = 1f;
                // boolValue is the open state. The true list holds the opening sound and the false
                // list the closing sound.
                trig.boolValue = a.Contains("open");
                trig.boolTrueAudios = new[] { Clip("door-open", 0.9f) };
                trig.boolFalseAudios = new[] { Clip("door-close", 0.7f) };
                // Named holds the DoorLock, so set on this name changes lock fields.
                Named[a[0]] = dl;
            };
            Commands["light"] = a =>
            {
                var go = new GameObject("Light " + a[0]);
                go.transform.position = Vec(a, 1);
                var an = go.AddComponent<Animator>();
                // Only animators given this trigger can report flickers in ShowFx.
                if (!a.Contains("noflicker")) an.AddParameter("Flicker", AnimatorControllerParameterType.Trigger);
                an.AddParameter("on", AnimatorControllerParameterType.Bool);
                an.SetBool("on", !a.Contains("off"));
                // Registering the animator in the powered-lights list is what puts it under the
                // plug-in's reach and into ShowFx.
                RoundManager.Instance.allPoweredLightsAnimators.Add(an);
                Named[a[0]] = an;
            };
            Commands["breaker"] = a =>
            {
                // Reuses any existing breaker box, so repeated breaker commands toggle one box.
                // Any word other than "on" switches power off.
                BreakerBox box = Object.FindObjectOfType<BreakerBox>() ?? new GameObject("BreakerBox").AddComponent<BreakerBox>();
                box.isPowerOn = a[0] == "on";
            };
            // An item type with a drop sound but no grab or pocket sound.
            Commands["itemtype"] = a => ItemType(a[0], a.Contains("scrap"), true, false, false);
            Commands["scrap"] = a =>
            {
                // Each scrap command registers a fresh scrap Item type with a drop sound only,
                // even when the name repeats.
                GrabbableObject g = Spawn<GrabbableObject>(a[0], ItemType(a[0], true, true, false, false));
                g.transform.position = Vec(a, 1);
                g.isInShipRoom = a.Contains("ship");
            };
            Commands["carry"] = a =>
            {
                PlayerControllerB p = Player(a[0]);
                // "none" swaps in an empty array of the same length and clears the held object.
                // The old items stay in the scene and in Named.
                if (a[1] == "none") { p.ItemSlots = new GrabbableObject[p.ItemSlots.Length]; p.currentlyHeldObjectServer = null; return; }
                // A new non-scrap item type is made per call, with only the sounds whose words are
                // given.
                Give(p, Spawn<GrabbableObject>(a[1], ItemType(a[1], false, a.Contains("drop"), a.Contains("grab"), a.Contains("pocket"))));
            };
            Commands["flashlight"] = a => Flashlight(Player(a[0]), a[1] == "on");
            Commands["walkie"] = a => Walkie(Player(a[0]), a[1], a.Contains("pocket"));
            Commands["model"] = a => Model(Player(a[0]), !a.Contains("nocanvas"));
            Commands["fx"] = a => ShowFx();
        }

        /// <summary>
        /// Up to two decimals, with trailing zeros dropped and invariant culture: 3.14159 prints as
        /// "3.14" and 2 as "2".
        /// </summary>
        private static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
        private static string V(Vector3 v) => "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";

        /// <summary>A silent clip of the given length, as the game's sound assets would be.</summary>
        private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

        /// <summary>
        /// A later box with the same name replaces the earlier one in Named. The layer and tag are
        /// set at creation, and the tag must be one the engine accepts.
        /// </summary>
        private void Box(string name, Vector3 center, Vector3 size, string tag)
        {
            var go = new GameObject(name) { layer = RoomLayer, tag = tag };
            go.transform.position = center;
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            Named[name] = box;
        }

        /// <summary>
        /// Every call appends a new Item to the game's list, even for a name already there. The
        /// prefab stays inactive and carries a 3D AudioSource.
        /// </summary>
        private Item ItemType(string name, bool scrap, bool drop, bool grab, bool pocket)
        {
            var prefab = new GameObject(name + " prefab");
            prefab.SetActive(false);
            prefab.AddComponent<AudioSource>().spatialBlend = 1f;
            var it = new Item
            {
                name = name, itemName = name, isScrap = scrap, spawnPrefab = prefab,
                dropSFX = drop ? Clip(name + "-drop", 0.6f) : null,
                grabSFX = grab ? Clip(name + "-grab", 0.4f) : null,
                pocketSFX = pocket ? Clip(name + "-pocket", 0.5f) : null,
            };
            // The list is created on first use. Round must already exist.
            Round.allItemsList ??= new AllItemsList();
            Round.allItemsList.itemsList.Add(it);
            return it;
        }

        /// <summary>
        /// The AudioSource is added to the same object as the item, which is where Flashlight and
        /// Walkie later fetch it with GetComponent.
        /// </summary>
        private T Spawn<T>(string name, Item it) where T : GrabbableObject
        {
            var go = new GameObject(name);
            go.AddComponent<AudioSource>().spatialBlend = 1f;
            T g = go.AddComponent<T>();
            g.itemProperties = it;
            Named[name] = g;
            return g;
        }

        private static void Give(PlayerControllerB p, GrabbableObject g)
        {
            // Takes the first empty slot. If every slot is full, the command fails with the
            // player's name.
            int slot = Array.FindIndex(p.ItemSlots, s => s == null);
            if (slot < 0) throw new ScenarioException(p.playerUsername + " has no free slot");
            p.ItemSlots[slot] = g;
            g.playerHeldBy = p;
            g.isHeld = true;
            // Every given item starts held and pocketed. Flashlight and Walkie change isPocketed
            // afterwards when the item should be in hand.
            g.isPocketed = true;
            g.transform.SetParent(p.transform, false);
            // Parented without keeping world position, so the item sits 1.2 up and 0.3 ahead of
            // the player's origin.
            g.transform.localPosition = new Vector3(0f, 1.2f, 0.3f);
        }

        private void Flashlight(PlayerControllerB p, bool on)
        {
            // Reuses the first flashlight already in the player's slots, so repeated commands only
            // switch it.
            var f = p.ItemSlots.OfType<FlashlightItem>().FirstOrDefault();
            if (f == null)
            {
                f = Spawn<FlashlightItem>(p.playerUsername + "-flashlight", ItemType("Flashlight", false, true, true, true));
                Give(p, f);
                // The bulb at 400 and the glow at 20 are the starting intensities that fx reports,
                // letting changes made by the plug-in show up.
                f.flashlightBulb = new GameObject("Bulb").AddComponent<Light>();
                f.flashlightBulb.intensity = 400f;
                f.flashlightBulbGlow = new GameObject("Glow").AddComponent<Light>();
                f.flashlightBulbGlow.intensity = 20f;
                f.flashlightBulb.transform.SetParent(f.transform, false);
                f.flashlightBulbGlow.transform.SetParent(f.transform, false);
                // The flashlight's audio is the source Spawn put on its object.
                f.flashlightAudio = f.GetComponent<AudioSource>();
                f.flashlightFlicker = Clip("flashlight-flicker", 0.3f);
            }
            f.isPocketed = false;
            p.currentlyHeldObjectServer = f;
            // The item is taken out of the pocket and made the held object before it is switched.
            f.SwitchFlashlight(on);
        }

        /// <summary>
        /// Each call changes only the parts its word names and keeps the rest. For example, "walkie
        /// A on" followed by "walkie A talk" leaves the walkie in use and also speaking.
        /// </summary>
        private void Walkie(PlayerControllerB p, string how, bool pocket)
        {
            var w = p.ItemSlots.OfType<WalkieTalkie>().FirstOrDefault();
            if (w == null)
            {
                w = Spawn<WalkieTalkie>(p.playerUsername + "-walkie", ItemType("Walkie-talkie", false, true, true, true));
                Give(p, w);
                w.thisAudio = w.GetComponent<AudioSource>();
                w.startTransmissionSFX = new[] { Clip("walkie-start", 0.4f) };
                w.stopTransmissionSFX = new[] { Clip("walkie-stop", 0.35f) };
            }
            w.isPocketed = pocket;
            // Pocketing does not clear holdingWalkieTalkie or the held object set by an earlier
            // unpocketed call.
            if (!pocket) { p.currentlyHeldObjectServer = w; p.holdingWalkieTalkie = true; }
            if (how == "on" || how == "off") w.isBeingUsed = how == "on";
            if (how == "talk" || how == "quiet") w.clientIsHoldingAndSpeakingIntoThis = how == "talk";
            // "flat" puts in an empty battery and "charged" a full one. Any other word keeps the
            // current battery.
            w.insertedBattery = how == "flat" ? new Battery(true, 0f) : how == "charged" ? new Battery(false, 1f) : w.insertedBattery;
        }

        /// <summary>A skinned body of a few hundred vertices under the player and a username canvas with its text.</summary>
        private void Model(PlayerControllerB p, bool canvas)
        {
            // The body goes on layer 3.
            var body = new GameObject("PlayerModel") { layer = 3 };
            body.transform.SetParent(p.transform, false);
            var smr = body.AddComponent<SkinnedMeshRenderer>();
            // The 300 vertices wind round a 0.3-radius spiral, rising from 0 to about 1.99 (i =
            // 299 gives 2 × 299 / 300). Only positions are set.
            smr.sharedMesh = new Mesh { name = "Body", vertices = Enumerable.Range(0, 300).Select(i => new Vector3(0.3f * (float)Math.Sin(i), 2f * i / 300f, 0.3f * (float)Math.Cos(i))).ToArray() };
            smr.sharedMaterials = new[] { new Material { name = "Suit" } };
            p.thisPlayerModel = smr;
            var text = new GameObject("UsernameText");
            // Relies on the billboard transform that AddPlayer creates.
            text.transform.SetParent(p.usernameBillboard, false);
            p.usernameBillboardText = text.AddComponent<TextMeshProUGUI>();
            p.usernameBillboardText.text = p.playerUsername;
            p.usernameBillboardText.fontSize = 6f;
            // With nocanvas, usernameCanvas stays unset and only the text exists.
            if (!canvas) return;
            p.usernameCanvas = p.usernameBillboard.gameObject.AddComponent<Canvas>();
            // The billboard's CanvasGroup starts fully transparent.
            p.usernameBillboard.gameObject.AddComponent<CanvasGroup>().alpha = 0f;
        }

        /// <summary>
        /// Four sweeps over the scene: sounding sources, flickered lights, flashlight intensities,
        /// and the plug-in's figure and tag objects.
        /// </summary>
        private void ShowFx()
        {
            foreach (AudioSource s in Object.FindObjectsOfType<AudioSource>())
            {
                // Sources for which Audible returns nothing print no line.
                AudioClip[] now = s.Audible();
                OccludeAudio occ = s.GetComponent<OccludeAudio>();
                // Muffling is reported only when the source has an OccludeAudio that is overriding
                // its low-pass.
                if (now.Length > 0) Print(Stamp() + "fx sounding on " + s.name + ": " + string.Join(", ", now.Select(c => c.name)) + " vol " + F(s.volume) + (s.loop ? " looping" : "")
                    + (occ != null && occ.overridingLowPass ? " muffled to " + F(occ.lowPassOverride) + " Hz" + (occ.useReverb ? " with reverb" : "") : ""));
            }
            foreach (Animator an in RoundManager.Instance.allPoweredLightsAnimators)
                if (an.TriggerCount("Flicker") > 0) Print(Stamp() + "fx light " + an.name + " flickered " + an.TriggerCount("Flicker") + "x");
            foreach (FlashlightItem f in Object.FindObjectsOfType<FlashlightItem>())
                Print(Stamp() + "fx " + f.name + " bulb " + F(f.flashlightBulb.intensity) + " glow " + F(f.flashlightBulbGlow.intensity));
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
            {
                // Objects are matched by exact name. The figure line reads the vertex count of the
                // shared mesh on its MeshFilter.
                if (go.name == "IsolationFigure") Print(Stamp() + "fx figure at " + V(go.transform.position) + " mesh " + go.GetComponent<MeshFilter>().sharedMesh.vertexCount + " vertices");
                if (go.name != "IsolationTag") continue;
                // Inactive children are searched too, so a hidden text is still found.
                TMP_Text t = go.GetComponentInChildren<TMP_Text>(true);
                CanvasGroup g = go.GetComponent<CanvasGroup>();
                // The alpha comes from a CanvasGroup when the tag has one, marked "canvas copy".
                // Otherwise it comes from the text colour's alpha, marked "text".
                Print(Stamp() + "fx tag \"" + t?.text + "\" at " + V(go.transform.position) + " alpha " + F(g != null ? g.alpha : t.color.a) + (g != null ? " (canvas copy)" : " (text)"));
            }
        }
    }
}
