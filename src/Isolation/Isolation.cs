/*
 * Exposes the mod to other code through Api, binds its BepInEx settings, holds the table of effect
 * definitions, and reaches optional mods only through reflection. Api reads the single Runner.I
 * instance and turns each failure into a neutral value ("", 0, false or "error"), so callers never
 * see an exception. Cfg.Bind must run before any Cfg entry is read. It walks EffectDefs.All to
 * create one on/off entry and one weight entry per effect, and it hands the voice-sharing key to
 * CfgMigration so an old setting can be carried over. The bridge classes look up foreign types
 * once and cache what they find, and the prompt, radio and DNC readers stop being called after
 * their first exception.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace Isolation
{
    /// <summary>
    /// Everything that gets called from the outside, for example by the optional DefinitelyNotCheats module.
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// API revision, so callers can tell which methods exist.
        /// </summary>
        public static int ApiVersion = 2;

        /// <summary>
        /// True while the microphone prompt is open, so another mod can wait before it starts its own prompt.
        /// </summary>
        public static bool VoicePromptOpen => VoicePrompt.Showing;

        /// <summary>
        /// Who hears the local microphone, as described by the share rules; an empty string when it
        /// can't be read.
        /// </summary>
        public static string VoiceSharing
        {
            get
            {
                // Describe and VoiceShare.Effective both run inside the try, so an exception from
                // either becomes the empty string promised above.
                try { return ShareRules.Describe(VoiceShare.Effective); }
                catch { return ""; }
            }
        }

        /// <summary>
        /// Whether Isolation is active in a running round.
        /// </summary>
        public static bool Available
        {
            // Available is read only when a runner exists, and a throw while reading it also
            // reports false.
            get { try { return Runner.I != null && Runner.I.Available; } catch { return false; } }
        }

        /// <summary>The meter level. 0 outside a round.</summary>
        public static float Level
        {
            get { try { return Runner.I != null ? Runner.I.Meter.Level : 0f; } catch { return 0f; } }
        }

        /// <summary>The tier the meter is currently in. 0 outside a round.</summary>
        public static int Tier { get { return MeterMath.Tier(Level); } }

        /// <summary>
        /// The ids that can be triggered, in the same order as in this file.
        /// </summary>
        public static string[] Effects()
        {
            // A new array is built on each call, so a caller can change it without touching
            // EffectDefs.All. The order follows the table: index 0 is ItemDrop and index 10 is
            // NameCall.
            string[] ids = new string[EffectDefs.All.Length];
            for (int i = 0; i < ids.Length; i++) ids[i] = EffectDefs.All[i].Id;
            return ids;
        }

        /// <summary>
        /// Fires one effect now, on this PC (the testing aid). Returns the runner's result, "not loaded"
        /// or "error".
        /// </summary>
        public static string Trigger(string effectId, bool force = true, bool ignoreDanger = false)
        {
            try
            {
                // The runner decides what force and ignoreDanger mean. This method only adds the
                // "not loaded" and "error" results.
                if (Runner.I == null) return "not loaded";
                return Runner.I.Trigger(effectId, force, ignoreDanger);
            }
            catch (Exception e) { Plugin.Warn("api-trigger", "Isolation.Api.Trigger failed: " + e.Message); return "error"; }
        }

        /// <summary>Add (or, with a negative number, take away) points on the meter. Testing aid.</summary>
        public static void AddLevel(float delta)
        {
            // Changes are ignored when no runner exists or the day is not active, and exceptions
            // are swallowed without a log.
            try { if (Runner.I != null && Runner.I.DayActive) Runner.I.Meter.Add(delta); }
            catch { }
        }
        /// <summary>Pause rolling for a number of seconds.</summary>
        public static void Suppress(float seconds)
        {
            // Unlike AddLevel there is no DayActive check, so a pause can be requested while a
            // runner exists but no day is active.
            try { if (Runner.I != null) Runner.I.Suppress(seconds); }
            catch { }
        }
    }

    // CONFIGURATION -----------------------------------------------------------

    internal static class Cfg
    {
        /// <summary>
        /// Every entry here is null until Bind has run, so reading .Value earlier throws a
        /// NullReferenceException.
        /// </summary>
        internal static ConfigEntry<bool> Enabled, SurpriseMode, SilhouetteNameTag, MirageFallback, LogEffects;
        internal static ConfigEntry<ShareAnswer> ShareMyVoiceAnswer;
        // The value of an older ShareMyVoice setting, if the config file still had one.
        internal static string MigratedOldShare;
        internal static ConfigEntry<MeterCornerOption> MeterCorner;
        internal static ConfigEntry<string> TriggerNow;
        internal static ConfigEntry<float> Intensity, BuildPerMinute, MinDistance, DistanceBonusMax, RegroupDistance, VoiceRange,
            DecayPerMinuteCompany, DecayPerMinuteOutside, GlobalGapStart, GlobalGapEnd, CooldownScale,
            EnemyBlockRadius, ChaseBlockRadius, FearBlock, QuietAfterDangerSeconds;
        internal static ConfigEntry<int> MaxPerDay;
        internal static ConfigEntry<SoloModeOption> SoloMode;
        internal static ConfigEntry<FriendDeadModeOption> FriendDeadMode;
        /// <summary>
        /// Keyed by EffectDef.Id with the dictionary's default case-sensitive comparison, unlike
        /// EffectDefs.Get. Look up with the exact Id, for example "NameCall" and not "namecall".
        /// </summary>
        internal static readonly Dictionary<string, ConfigEntry<bool>> EffectOn = new Dictionary<string, ConfigEntry<bool>>();
        internal static readonly Dictionary<string, ConfigEntry<float>> EffectWeight = new Dictionary<string, ConfigEntry<float>>();

        /// <summary>
        /// The voice entry is the one exception to plain binding: BindShareAnswer binds its own key
        /// so it can inspect orphaned values first. BepInEx applies each AcceptableValueRange to
        /// loaded and assigned values, so an Intensity of 5 in the file is clamped to 3.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            Enabled = c.Bind("General", "Enabled", true, "Master switch.");
            SurpriseMode = c.Bind("General", "SurpriseMode", true, "No meter on screen and no Info logs during a round. With false, a thin meter shows (see MeterCorner).");
            MeterCorner = c.Bind("General", "MeterCorner", MeterCornerOption.TopLeft, "Where the meter bar goes when SurpriseMode is off. 120x6 px, 60% alpha, tier colour.");
            Intensity = c.Bind("General", "Intensity", 1f, new ConfigDescription("Divides the gap between effects and multiplies the roll chance. Doesn't change volume.",
                new AcceptableValueRange<float>(0.25f, 3f)));
            SoloMode = c.Bind("General", "SoloMode", SoloModeOption.Off,
                "Off: nothing happens when nobody else has been in the game today. EnvironmentOnly: the meter counts all time inside as alone; only Door and LightFlicker fire.");
            FriendDeadMode = c.Bind("General", "FriendDeadMode", FriendDeadModeOption.EnvironmentOnly,
                "When every teammate is dead or has left. EnvironmentOnly: only Door and LightFlicker fire. All: everything fires. Off: the meter freezes and nothing fires.");

            BuildPerMinute      = c.Bind("Meter", "BuildPerMinute", 20f,        new ConfigDescription("Points per minute while alone, before the distance factor.", new AcceptableValueRange<float>(1f, 200f)));
            MinDistance         = c.Bind("Meter", "MinDistance", 25f,           new ConfigDescription("Metres. Closer than this counts as company.", new AcceptableValueRange<float>(5f, 100f)));
            DistanceBonusMax    = c.Bind("Meter", "DistanceBonusMax", 1.5f,     new ConfigDescription("Build multiplier at 3 x MinDistance or more.", new AcceptableValueRange<float>(1f, 5f)));
            RegroupDistance     = c.Bind("Meter", "RegroupDistance", 10f,       new ConfigDescription("Metres with line of sight (5 m without) for 1.5 s resets the meter.", new AcceptableValueRange<float>(5f, 40f)));
            VoiceRange          = c.Bind("Meter", "VoiceRange", 30f,            new ConfigDescription("Metres within which hearing a teammate talk counts as company.", new AcceptableValueRange<float>(0f, 100f)));
            DecayPerMinuteCompany = c.Bind("Meter", "DecayPerMinuteCompany", 15f, new ConfigDescription("Decay while in company but not regrouped.", new AcceptableValueRange<float>(0f, 200f)));
            DecayPerMinuteOutside = c.Bind("Meter", "DecayPerMinuteOutside", 30f, new ConfigDescription("Decay outside, in the ship or in the elevator.", new AcceptableValueRange<float>(0f, 200f)));

            GlobalGapStart      = c.Bind("Pacing", "GlobalGapStart", 90f,       new ConfigDescription("Seconds between effects at level 25.", new AcceptableValueRange<float>(5f, 900f)));
            GlobalGapEnd        = c.Bind("Pacing", "GlobalGapEnd", 35f,         new ConfigDescription("Seconds between effects at level 100.", new AcceptableValueRange<float>(5f, 900f)));
            CooldownScale       = c.Bind("Pacing", "CooldownScale", 1f,         new ConfigDescription("Multiplies every per-effect cooldown.", new AcceptableValueRange<float>(0.1f, 10f)));
            MaxPerDay           = c.Bind("Pacing", "MaxPerDay", 15,             new ConfigDescription("Automatic effects per day. DNC triggers don't count.", new AcceptableValueRange<int>(0, 200)));

            // Each effect gets an <Id> key and an <Id>Weight key in the Effects section, built
            // from the table's description and default weight. For example, NameTag's weight
            // starts at 0.4.
            foreach (EffectDef def in EffectDefs.All)
            {
                EffectOn[def.Id]     = c.Bind("Effects", def.Id, true, def.Description);
                EffectWeight[def.Id] = c.Bind("Effects", def.Id + "Weight", def.DefaultWeight,
                    new ConfigDescription("Relative weight of " + def.Id + ". 0 never picks it automatically.", new AcceptableValueRange<float>(0f, 20f)));
            }
            // Bound after the loop, so it sits among the per-effect keys in the Effects section
            // but belongs to no EffectDef.
            SilhouetteNameTag = c.Bind("Effects", "SilhouetteNameTag", false, "Show a name tag over the silhouette.");

            MirageFallback = c.Bind("Voice", "MirageFallback", true, "Use a teammate's Mirage recordings when Mimic+ has no name clip.");
            // Also sets MigratedOldShare to the old ShareMyVoice text, or to null when the file
            // had no such line.
            ShareMyVoiceAnswer = CfgMigration.BindShareAnswer(c, out MigratedOldShare);
            EnemyBlockRadius    = c.Bind("Safety", "EnemyBlockRadius", 20f,  new ConfigDescription("Metres. Any living enemy this close blocks effects.", new AcceptableValueRange<float>(0f, 100f)));
            ChaseBlockRadius    = c.Bind("Safety", "ChaseBlockRadius", 45f,  new ConfigDescription("Metres. An enemy targeting me this close blocks effects.", new AcceptableValueRange<float>(0f, 200f)));
            FearBlock           = c.Bind("Safety", "FearBlock", 0.25f,       new ConfigDescription("Block while the game's fear level is at or above this.", new AcceptableValueRange<float>(0f, 1f)));
            QuietAfterDangerSeconds = c.Bind("Safety", "QuietAfterDangerSeconds", 20f, new ConfigDescription("Seconds of calm needed after danger.", new AcceptableValueRange<float>(0f, 300f)));

            LogEffects = c.Bind("Debug", "LogEffects", false, "Log meter tiers and effect fires at Debug level.");
            // "None" comes first so the reset value named in the description is one of the allowed
            // choices. The list is built from the same table, so a new EffectDef becomes
            // selectable here with no further change.
            var ids = new System.Collections.Generic.List<string> { "None" };
            foreach (EffectDef d in EffectDefs.All) ids.Add(d.Id);
            TriggerNow = c.Bind("Debug", "TriggerNow", "None", new ConfigDescription(
                "Testing aid (pick it in LethalConfig during a round): fires that effect once on this PC, forced like a DNC trigger "
                + "(danger checks still apply), then resets to None. The result is logged.",
                new AcceptableValueList<string>(ids.ToArray())));
        }

        /// <summary>
        /// Copies the current values into m, and m does not follow later config changes, so call
        /// this again after an edit. Bind must have run first.
        /// </summary>
        internal static void FillMeter(MeterSettings m)
        {
            m.BuildPerMinute        = BuildPerMinute.Value;
            m.MinDistance           = MinDistance.Value;
            m.DistanceBonusMax      = DistanceBonusMax.Value;
            m.DecayPerMinuteCompany = DecayPerMinuteCompany.Value;
            m.DecayPerMinuteOutside = DecayPerMinuteOutside.Value;
        }
    }

    // EFFECT DEFINITIONS ------------------------------------------------------

    internal sealed class EffectDef
    {
        public string Id;
        public string Description;
        public int Tier;           // 1 to 3
        /// <summary>
        /// Left at 0 for eight of the eleven effects. Only NameTag and Silhouette set it to 1, and
        /// NameCall sets it to 2.
        /// </summary>
        public int DayCap;
        /// <summary>
        /// Default for the &lt;Id&gt;Weight entry, whose range allows 0 to 20.
        /// </summary>
        public float DefaultWeight;
        public float Cooldown;     // seconds, before CooldownScale
        /// <summary>
        /// Set only on Door and LightFlicker, the two effects that the SoloMode and FriendDeadMode
        /// descriptions name for EnvironmentOnly.
        /// </summary>
        public bool Environment;
        /// <summary>
        /// Set on six effects: FootstepsBehind, FootstepsAhead, FriendItem, NameTag, Silhouette and
        /// NameCall.
        /// </summary>
        public bool NeedsTeammate;
    }

    internal static class EffectDefs
    {
        /// <summary>
        /// These constants are also config key names, so renaming one moves a user's setting to a
        /// new key.
        /// </summary>
        public const string ItemDrop = "ItemDrop";
        public const string Door = "Door";
        public const string WalkieStatic = "WalkieStatic";
        public const string LightFlicker = "LightFlicker";
        public const string FootstepsBehind = "FootstepsBehind";
        public const string FootstepsAhead = "FootstepsAhead";
        public const string FriendItem = "FriendItem";
        public const string FlashlightStutter = "FlashlightStutter";
        public const string NameTag = "NameTag";
        public const string Silhouette = "Silhouette";
        public const string NameCall = "NameCall";

        /// <summary>
        /// A linear, case-insensitive scan of All. "door" finds Door, while an unknown id or a null
        /// id returns null.
        /// </summary>
        public static EffectDef Get(string id)
        {
            foreach (EffectDef d in All)
            {
                if (string.Equals(d.Id, id, StringComparison.OrdinalIgnoreCase))
                {
                    return d;
                }
            }
            return null;
        }

        /// <summary>
        /// The array order is the order that Api.Effects reports and that the TriggerNow list
        /// offers.
        /// </summary>
        public static readonly EffectDef[] All = new[]
        {
            new EffectDef { Id = ItemDrop,         Tier = 1, DefaultWeight = 3f, Cooldown = 120f, Description = "An item dropped somewhere out of sight." },
            new EffectDef { Id = Door,             Tier = 1, DefaultWeight = 3f, Cooldown = 150f, Environment = true, Description = "A door you can't see opens or closes (sound only; the door doesn't move)." },
            new EffectDef { Id = WalkieStatic,     Tier = 1, DefaultWeight = 2f, Cooldown = 180f, Description = "A short burst of static on your switched-on walkie." },
            new EffectDef { Id = LightFlicker,     Tier = 1, DefaultWeight = 2f, Cooldown = 240f, Environment = true, Description = "Nearby lights flicker (only on your screen)." },
            new EffectDef { Id = FootstepsBehind,  Tier = 2, DefaultWeight = 4f, Cooldown = 120f, NeedsTeammate = true, Description = "Your teammate's footsteps behind you." },
            new EffectDef { Id = FootstepsAhead,   Tier = 3, DefaultWeight = 2f, Cooldown = 180f, NeedsTeammate = true, Description = "Footsteps running away ahead of you." },
            new EffectDef { Id = FriendItem,       Tier = 2, DefaultWeight = 2f, Cooldown = 200f, NeedsTeammate = true, Description = "Your teammate swapping items round the corner." },
            new EffectDef { Id = FlashlightStutter,Tier = 2, DefaultWeight = 2f, Cooldown = 240f, Description = "Your flashlight stutters for a moment (only on your screen)." },
            new EffectDef { Id = NameTag,          Tier = 2, DefaultWeight = 0.4f, Cooldown = 900f, DayCap = 1, NeedsTeammate = true, Description = "A glimpse of your teammate's name tag in the distance (very rare)." },
            new EffectDef { Id = Silhouette,       Tier = 3, DefaultWeight = 0.2f, Cooldown = 1500f, DayCap = 1, NeedsTeammate = true, Description = "A glimpse of your teammate standing in the distance (very rare)." },
            new EffectDef { Id = NameCall,         Tier = 3, DefaultWeight = 1f, Cooldown = 600f, DayCap = 2, NeedsTeammate = true, Description = "Your teammate's voice calling from far away." },
        };
    }

    /// <summary>
    /// Setting renames. A line BepInEx no longer binds survives as an orphaned entry with its own value;
    /// OrphanValue reads (and optionally removes) it through reflection, returning null when that
    /// isn't possible.
    /// </summary>
    internal static class CfgMigration
    {
        internal const string Section = "Voice";
        internal const string OldKey = "ShareMyVoice";
        internal const string NewKey = "ShareMyVoiceAnswer";
        internal const string Description =
            "Let my PC send short clips of my voice (from my own Mirage recordings, at most 2.5 s, kept in memory "
            + "only and deleted at the end of the day) for a teammate's name calls. Ask = not shared; you're asked "
            + "once in orbit with another player. Yes / No = your answer. Replaces the old ShareMyVoice true/false (an old true is not taken as a yes).";

        /// <summary>
        /// hasNew is read before Bind, because BepInEx moves an orphaned value into the entry it
        /// binds. The old key is read with remove set to true, so it is dropped from the orphans
        /// before saving. Only a mapped No is carried over, and only when the file had no new key
        /// yet; every other case keeps the bound value, which is Ask on a fresh key.
        /// </summary>
        internal static ConfigEntry<ShareAnswer> BindShareAnswer(ConfigFile c, out string oldValue)
        {
            bool hasNew = OrphanValue(c, Section, NewKey, false) != null;
            oldValue = OrphanValue(c, Section, OldKey, true);
            var entry = c.Bind(Section, NewKey, ShareAnswer.Ask, Description);
            if (oldValue != null)
            {
                if (!hasNew && ShareRules.MigrateOldBool(oldValue) == ShareAnswer.No) entry.Value = ShareAnswer.No;
                // Saving writes the file without the removed old key. If the save throws, the old
                // line stays in the file and the same migration runs again at the next start.
                try { c.Save(); } catch { }
            }
            return entry;
        }

        /// <summary>
        /// OrphanedEntries is found through reflection with both public and non-public flags. A
        /// missing property, a value of another type or any exception gives null. A key that is
        /// present with a null value returns "", so null always means "not found".
        /// </summary>
        internal static string OrphanValue(ConfigFile c, string section, string key, bool remove)
        {
            try
            {
                var pi = typeof(ConfigFile).GetProperty("OrphanedEntries",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                var dict = pi == null ? null : pi.GetValue(c, null) as Dictionary<ConfigDefinition, string>;
                if (dict == null) return null;
                var def = new ConfigDefinition(section, key);
                string v;
                if (!dict.TryGetValue(def, out v)) return null;
                if (remove) dict.Remove(def);
                return v ?? "";
            }
            catch { return null; }
        }
    }

    // MIMIC+ BRIDGE -----------------------------------------------------------
    // Soft dependency, bound by name with reflection.

    internal static class MimicBridge
    {
        static bool _looked;
        static Func<bool> _playing;
        // Methods of Mimic+'s static API class, looked up by name so this plugin doesn't reference the DLL.
        static System.Reflection.MethodInfo _nameClip, _keyOf, _myConsent, _consentStates;
        /// <summary>
        /// Stays 0 when Mimic+ or its ApiVersion member is missing or is not an int.
        /// </summary>
        static int _apiVersion;
        static int _consentApi;
        static bool _nameClipGated;
        static Func<bool> _promptOpen;
        /// <summary>
        /// Each flag is set after the first exception from its delegate, and that delegate is not
        /// called again afterwards.
        /// </summary>
        static bool _promptBroken, _playingBroken;

        /// <summary>0 when the Mimic+ class isn't there.</summary>
        public static int ApiVersion { get { Look(); return _apiVersion; } }

        /// <summary>
        /// Counts Mimic+ as present when either the radio flag or a positive API version was found,
        /// so a build that has only one of them still counts.
        /// </summary>
        public static bool Present { get { Look(); return _playing != null || _apiVersion > 0; } }

        /// <summary>Whether the consent-gated NameClip and the consent states are available.</summary>
        public static bool HasGatedNameClip { get { Look(); return _nameClip != null && _nameClipGated && _consentApi >= 1 && _consentStates != null; } }

        /// <summary>
        /// Every public member calls this first, and it fills all cached members in one pass. Each
        /// method found is checked against the expected signature and return type and is dropped if
        /// it differs, so the later Invoke casts hold.
        /// </summary>
        static void Look()
        {
            if (_looked) return;
            // Marked before the lookup, so an exception partway keeps whatever was already found
            // and the lookup is not retried.
            _looked = true;
            try
            {
                // Two type names are tried for the radio flag, and the first one found is used.
                _playing = StaticBoolGetter("MimicPlus.RadioState", "Playing") ?? StaticBoolGetter("MimicPlus.RadioPlayer", "Playing");
                Type mimicDbg = QuietTypes.Find("MimicPlus.Debug");
                if (mimicDbg != null)
                {
                    var f = mimicDbg.GetField("ApiVersion", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                    // ApiVersion may be a const or a static field, and a value that is not an int
                    // leaves the version at 0.
                    if (f != null && (f.IsLiteral ? f.GetRawConstantValue() : f.GetValue(null)) is int api) _apiVersion = api;
                    // NameClip is looked for only from API version 2 on, and only as the (string,
                    // string, bool) overload.
                    if (_apiVersion >= 2)
                    {
                        _nameClip = mimicDbg.GetMethod("NameClip", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null,
                            new[] { typeof(string), typeof(string), typeof(bool) }, null);
                    }
                    if (_nameClip != null && _nameClip.ReturnType != typeof(byte[])) _nameClip = null;
                    _consentApi = StaticInt(mimicDbg, "ConsentApiVersion");
                    _nameClipGated = StaticBool(mimicDbg, "NameClipConsentGated");
                    if (_consentApi >= 1)
                    {
                        _myConsent = mimicDbg.GetMethod("MyConsent", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, Type.EmptyTypes, null);
                        if (_myConsent != null && _myConsent.ReturnType != typeof(string)) _myConsent = null;
                        _consentStates = mimicDbg.GetMethod("ConsentStates", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, Type.EmptyTypes, null);
                        if (_consentStates != null && _consentStates.ReturnType != typeof(string[])) _consentStates = null;
                    }
                    _promptOpen = StaticBoolGetter("MimicPlus.Debug", "ConsentPromptOpen");
                }
                // When the Debug class or its prompt member is missing, ConsentUi.Showing is tried
                // instead.
                if (_promptOpen == null) _promptOpen = StaticBoolGetter("MimicPlus.ConsentUi", "Showing");
                var mimicSession = QuietTypes.Find("MimicPlus.Session");
                // Optional: when this stays null, KeyOf below builds its own key.
                _keyOf = mimicSession?.GetMethod("KeyOf", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
                    null, new[] { typeof(GameNetcodeStuff.PlayerControllerB) }, null);
                if (_keyOf != null && _keyOf.ReturnType != typeof(string)) _keyOf = null;
            }
            catch (Exception e) { Plugin.Warn("mimic-lookup", "Mimic+ lookup failed, treating it as missing: " + e.Message); }
        }

        // Null when the class or a bool member of that name isn't there.
        static Func<bool> StaticBoolGetter(string typeName, string prop)
        {
            // A bool property becomes a direct delegate, while a bool field is read through
            // reflection on each call. Non-public members are included here, unlike StaticValue,
            // which sees only public ones.
            Type t = QuietTypes.Find(typeName);
            if (t == null) return null;
            var getter = t.GetProperty(prop, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.GetGetMethod(true);
            if (getter != null && getter.ReturnType == typeof(bool)) return (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), getter);
            var f = t.GetField(prop, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            if (f != null && f.FieldType == typeof(bool)) return () => (bool)f.GetValue(null);
            return null;
        }

        /// <summary>
        /// A field is used before a property of the same name, and const fields are read with
        /// GetRawConstantValue. Returns null when neither exists.
        /// </summary>
        static object StaticValue(Type t, string name)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (f != null) return f.IsLiteral ? f.GetRawConstantValue() : f.GetValue(null);
            return t.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)?.GetGetMethod()?.Invoke(null, null);
        }

        /// <summary>
        /// A missing member, a wrong type or an exception gives 0, so a version stored as a long
        /// reads as 0.
        /// </summary>
        static int StaticInt(Type t, string name) { try { return StaticValue(t, name) is int v ? v : 0; } catch { return 0; } }

        static bool StaticBool(Type t, string name) { try { return StaticValue(t, name) is bool v && v; } catch { return false; } }

        /// <summary>
        /// Whether Mimic+'s consent prompt is open right now. False when Mimic+ isn't there; null when
        /// the prompt state can't be read (the first failed read is logged, later reads give up quietly).
        /// </summary>
        public static bool? ConsentPromptOpen()
        {
            Look();
            if (!Present) return false;
            // null is kept apart from false: it means Mimic+ is present but its prompt state is
            // unknown, so a caller can wait instead of assuming the prompt is closed.
            if (_promptOpen == null || _promptBroken) return null;
            try { return _promptOpen(); }
            catch (Exception e)
            {
                _promptBroken = true;
                Plugin.Warn("mimic-prompt", "Couldn't read Mimic+'s prompt state; waiting longer instead: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// My consent setting as Mimic+ reports it; "" when Mimic+ isn't there, predates the consent API
        /// or the read failed.
        /// </summary>
        public static string MyConsent()
        {
            Look();
            if (_myConsent == null) return "";
            try { return _myConsent.Invoke(null, null) as string ?? ""; } catch { return ""; }
        }

        /// <summary>
        /// The speaker's consent level, mapped from Mimic+'s consent states by ShareRules.MimicLevelFor.
        /// 0 when Mimic+ isn't there, predates the consent API, the key is empty or the read threw.
        /// </summary>
        public static int SpeakerConsent(string key)
        {
            Look();
            if (_consentStates == null || string.IsNullOrEmpty(key)) return 0;
            // Unlike the prompt and radio readers, this has no broken flag, so a throw is logged
            // each time and later calls try again. InnerException is used to get past the
            // reflection wrapper.
            try { return ShareRules.MimicLevelFor(_consentStates.Invoke(null, null) as string[], key); }
            catch (Exception e) { Plugin.Warn("mimic-consent", "Couldn't read Mimic+ consent states; not using Mimic+ name clips: " + (e.InnerException ?? e).Message); }
            return 0;
        }

        // Whether Mimic+'s radio is playing on the local PC.
        public static bool RadioPlaying()
        {
            Look();
            if (_playing == null || _playingBroken) return false;
            try { return _playing(); }
            catch (Exception e) { _playingBroken = true; Plugin.Warn("mimic-playing", "Couldn't read Mimic+ radio state; ignoring it from now on: " + e.Message); return false; }
        }

        // Mimic+'s key for a player (Session.KeyOf), with a fallback built the same way when it can't be called.
        public static string KeyOf(PlayerControllerB pc)
        {
            if (pc == null) return "";
            Look();
            // A null result from Session.KeyOf returns "" without using the fallback; only an
            // exception falls through to it.
            if (_keyOf != null) { try { return (string)_keyOf.Invoke(null, new object[] { pc }) ?? ""; } catch { } }
            // The fallback is a non-zero Steam id as decimal text. Otherwise it is "lan_" plus the
            // lowercased, trimmed name with spaces turned into underscores, so " Ann Lee" gives
            // "lan_ann_lee".
            if (pc.playerSteamId != 0UL) return pc.playerSteamId.ToString();
            return "lan_" + (pc.playerUsername ?? "").ToLowerInvariant().Trim().Replace(' ', '_');
        }

        /// <summary>
        /// A clip of the speaker saying the target's name, from Mimic+'s gated NameClip. Null when the
        /// gated API isn't there, the speaker hasn't given consent, or the call failed.
        /// </summary>
        public static byte[] NameClip(string speakerKey, string targetKey)
        {
            Look();
            if (!HasGatedNameClip) return null;
            // The consent level is read fresh on each call, and a level of 0 or less means no
            // clip.
            int level = SpeakerConsent(speakerKey);
            if (level <= 0) { Plugin.Debug("Voice: no Mimic+ name clip (the speaker hasn't allowed Mimic+ recording on this host)"); return null; }
            // The bool argument is true only when the level reaches
            // ShareRules.LevelMirageAndMimic. A result that is not a byte[] becomes null.
            try { return _nameClip.Invoke(null, new object[] { speakerKey, targetKey, level >= ShareRules.LevelMirageAndMimic }) as byte[]; }
            catch (Exception e) { Plugin.Warn("mimic-nameclip", "Mimic+ NameClip failed: " + (e.InnerException ?? e).Message); return null; }
        }
    }

    // DEFINITELY NOT CHEATS BRIDGE --------------------------------------------

    internal static class DncBridge
    {
        static bool _looked, _broken;
        static System.Reflection.FieldInfo _running;

        /// <summary>
        /// Whether a DNC effect is running on this PC right now. False when DNC isn't there or its
        /// list can't be read.
        /// </summary>
        public static bool LocalEffectRunning()
        {
            // The field is looked up once. If DNC or the field is missing, every call returns
            // false without further reflection.
            if (!_looked)
            {
                _looked = true;
                try
                {
                    _running = QuietTypes.Find("DefinitelyNotCheats.FxRunner")?.GetField("Running",
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                }
                catch { _running = null; }
            }
            if (_running == null || _broken) return false;
            try
            {
                // Any ICollection with at least one element counts as running, and a null or
                // non-collection value gives false. After an exception the check is switched off
                // for as long as the process runs.
                return _running.GetValue(null) is System.Collections.ICollection list && list.Count > 0;
            }
            catch { _broken = true; return false; }
        }
    }

    // RECORDING MOD BRIDGE ----------------------------------------------------

    internal static class MirageBridge
    {
        /// <summary>
        /// The recording mod's recording directory, falling back to the default location beside the
        /// game's data folder; null if neither can be worked out.
        /// </summary>
        public static string RecordingDirectory()
        {
            // The recording mod's own setting is used only when it is a non-empty string.
            try
            {
                var t = QuietTypes.Find("Mirage.Domain.Directory");
                if (t?.GetProperty("recordingDirectory", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static) is System.Reflection.PropertyInfo p
                    && p.GetValue(null) is string dir && dir.Length > 0)
                    return dir;
            }
            catch { }
            try
            {
                // Otherwise the path is Mirage/Recording inside the parent of
                // Application.dataPath, which for a Unity player is the folder that holds the
                // game's data folder.
                return System.IO.Path.Combine(System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(Application.dataPath), "Mirage"), "Recording");
            }
            catch { return null; }
        }
    }

    // EFFECT CONTEXTS ---------------------------------------------------------

    /// <summary>Per-round state each effect can use.</summary>
    internal sealed class Ctx
    {
        public PlayerControllerB Local;
        public UnityEngine.Camera Cam;
        public PlayerControllerB Copy;

        // The local player's footstep AudioSource, or null without a local player.
        public AudioSource MixerFallback => (Local != null) ? Local.movementAudio : null;
    }
}
