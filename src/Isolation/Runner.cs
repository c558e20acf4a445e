/*
 * Runs the mod's per-client loop: it watches the local player and teammates, fills a tension meter
 * while the player is alone inside the facility, and fires one scare effect at a time once the
 * meter reaches a tier. Update runs the current effect every frame and calls Tick every quarter
 * second. Tick decides whether a day is active, sorts the other players into living and connected
 * lists, rates the situation, steps the meter and stops or starts effects. Trigger lets outside
 * code and the TriggerNow config entry start an effect by id. MeterBar draws the meter level read
 * from the same Runner.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using Dissonance;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace Isolation
{
    internal sealed class Runner : MonoBehaviour
    {
        /// <summary>
        /// Static handle to the live instance, set in Awake.
        /// </summary>
        internal static Runner I;
        /// <summary>
        /// Read by MeterBar every repaint and stepped by Tick; Reset is called on day start, day
        /// end, death and round over.
        /// </summary>
        internal readonly Meter Meter = new Meter();
        internal readonly EffectBook Book = new EffectBook();
        private readonly MeterSettings _ms = new MeterSettings();
        private readonly Grace _grace = new Grace();
        private readonly Scheduler _sched = new Scheduler();
        private readonly Ctx _ctx = new Ctx();

        /// <summary>
        /// Update adds up frame times and runs Tick once the total reaches this, passing the whole
        /// total: frames of 0.1, 0.1 and 0.1 s give one Tick with dt 0.3.
        /// </summary>
        private const float TickInterval = 0.25f;
        private const float LosRange = 40f;          // only LOS for people within this range
        private const float RegroupHold = 1.5f;      // proximity debounce
        private const float MaskedRadius = 40f;
        /// <summary>
        /// Seconds after MimicEndedAt during which Danger reports the radio and blocks effects.
        /// </summary>
        private const float MimicQuiet = 20f;
        private const float AmbientQuiet = 8f;

        /// <summary>
        /// Time before which no auto effect may start; Suppress only ever pushes it later.
        /// </summary>
        private float _suppressUntil = -1f;
        /// <summary>
        /// Time of the last real danger; the -999 start keeps the quiet-after-danger window closed
        /// at day start.
        /// </summary>
        private float _dangerAt = -999f;
        /// <summary>
        /// Danger reports a vanilla ambient sound for AmbientQuiet seconds after this time.
        /// </summary>
        internal static float AmbientSoundAt = -999f;
        /// <summary>
        /// Tick stamps this on every tick while the radio plays, so the 20 s quiet counts from the
        /// last tick it was heard.
        /// </summary>
        internal static float MimicEndedAt = -999f;  // Mimic+ radio hook

        internal Situation Situation;
        /// <summary>
        /// True when only effects marked Environment may run: nobody else joined and solo mode is
        /// on, or everyone is dead and FriendDeadMode is EnvironmentOnly.
        /// </summary>
        internal bool EnvOnly;
        internal bool DayActive;

        /// <summary>
        /// Latches on the first tick the local player is dead, so the one-time cleanup runs only
        /// once per day.
        /// </summary>
        private bool _deadToday;
        /// <summary>
        /// Once true it stays true for the day, so losing all teammates later counts as "friends
        /// dead" and not "nobody ever".
        /// </summary>
        private bool _hadOthersToday;
        private bool _wasInside;
        /// <summary>
        /// Previous tick's regroup state, used to act only on the edge from not regrouped to
        /// regrouped.
        /// </summary>
        private bool _wasRegrouped;
        private int _lastTier;
        /// <summary>
        /// Round-robin index into _living; each tick only one teammate gets a line-of-sight
        /// raycast.
        /// </summary>
        private int _losCursor;
        /// <summary>
        /// Error count; at 30 Update stops and Available turns false until restart.
        /// </summary>
        private int _errors;
        private float _tickAcc;
        private string _danger;
        /// <summary>
        /// Gap worked out when an effect begins and passed to the scheduler only when it ends.
        /// </summary>
        private float _pendingGap;

        // Proximity/LOS.
        private float[] _regroupTimer = new float[8];
        /// <summary>
        /// Cached sight result per player slot; a slot is refreshed only on its round-robin turn
        /// and cleared when out of range or outside.
        /// </summary>
        private bool[] _los = new bool[8];
        /// <summary>
        /// Both lists hold indices into allPlayerScripts, not players; _connected holds living and
        /// dead teammates, _living only those alive and controlled.
        /// </summary>
        private readonly List<int> _living = new List<int>(8);
        private readonly List<int> _connected = new List<int>(8);

        // Copy candidates. Memory is for the local player's experience and resets each day; it is not persisted.
        private PlayerControllerB _lastCompany;
        private PlayerControllerB _randomCopy;
        private PlayerControllerB _local;

        // One effect at a time.
        private Effect _current;
        /// <summary>
        /// Forced effects survive regrouping and leaving the facility.
        /// </summary>
        private bool _currentForced;
        /// <summary>
        /// When set, a danger found in Tick does not stop the running effect.
        /// </summary>
        private bool _currentIgnoreDanger;
        /// <summary>
        /// Set by StopCurrent so a fading effect is not stopped again on later ticks.
        /// </summary>
        private bool _currentStopping;

        // Auto-firing.
        private readonly List<EffectDef> _cands = new List<EffectDef>(16);
        /// <summary>
        /// Parallel to _cands: index i holds the config weight of _cands[i].
        /// </summary>
        private readonly List<float> _weights = new List<float>(16);

        // Reflection for the hearing condition so an API change cannot break the file.
        private static Func<PlayerControllerB, PlayerControllerB, bool> _hearingWalkie;
        /// <summary>
        /// Makes the reflection lookup run only once per process, whether it found the method or
        /// not.
        /// </summary>
        private static bool _hearingLooked;

        /// <summary>
        /// The bar starts disabled; Tick turns it on only while a day is active and SurpriseMode is
        /// off.
        /// </summary>
        private void Awake()
        {
            I = this;
            _bar = gameObject.AddComponent<MeterBar>();
            _bar.Runner = this;
            _bar.enabled = false;
        }

        private void Update()
        {
            // The error budget is spent; the whole loop stays off.
            if (_errors >= 30) return;
            try
            {
                float dt = Time.deltaTime;
                Fx.TickPool(dt);
                if (_current != null)
                {
                    // A throwing effect is cleaned up and disabled for the day, but the rest of
                    // the loop keeps running.
                    try { _current.Frame(dt); }
                    catch (Exception e) { BreakCurrent(e); }
                    // Done is checked after Frame so an effect that finishes this frame is cleaned
                    // up and the scheduler notified right away.
                    if (_current != null && _current.Done) EndCurrent();
                }
                _tickAcc += dt;
                if (_tickAcc >= TickInterval)
                {
                    // The accumulator is reset before Tick so an exception inside Tick does not
                    // make it fire again next frame.
                    float acc = _tickAcc; _tickAcc = 0f;
                    Tick(acc);
                }
            }
            catch (Exception e) { Error("tick", e); }
        }

        private void LateUpdate()
        {
            if (_current == null) return;
            try { _current.LateFrame(); }
            catch (Exception e) { BreakCurrent(e); }
        }

        /// <summary>
        /// Counts every handled error; the thirtieth one also ends the day.
        /// </summary>
        private void Error(string site, Exception e)
        {
            _errors++;
            Plugin.Warn("err-" + site, "Isolation error in " + site + " (handled): " + e);
            if (_errors >= 30)
            {
                Plugin.Warn("err-budget", "Isolation hit too many errors and is switching itself off until restart.");
                // Errors from EndDay are swallowed so Error never calls itself.
                try { EndDay("error budget"); } catch { }
            }
        }

        // ------------------------------------------------------------ tick

        private void Tick(float dt)
        {
            // Tick runs the per-quarter-second logic in a fixed order: bar, voice and radio
            // bookkeeping, round checks, death, teammate sorting, situation, meter, stopping a
            // running effect, then a possible auto effect.
            float time = Time.time;
            bool barWanted = !Cfg.SurpriseMode.Value && DayActive;
            if (_bar != null && _bar.enabled != barWanted) _bar.enabled = barWanted;
            Voice.EnsureRegistered();
            Voice.Tick();
            if (MimicBridge.RadioPlaying()) MimicEndedAt = time;

            CheckTestTrigger();

            StartOfRound sor = StartOfRound.Instance;
            TimeOfDay tod = TimeOfDay.Instance;
            PlayerControllerB local = sor != null ? sor.localPlayerController : null;
            _local = local;

            // Any of these means no day is in progress; the meter is zeroed every tick while this
            // holds.
            bool roundOver = !Cfg.Enabled.Value || sor == null || local == null || tod == null
                             || sor.inShipPhase || !tod.currentDayTimeStarted || sor.shipIsLeaving;
            if (roundOver)
            {
                if (DayActive) EndDay(sor != null && sor.shipIsLeaving ? "ship leaving" : "round over");
                Situation = Situation.Inactive;
                Meter.Reset();
                return;
            }

            // The day starts lazily on the first tick that passes the round checks.
            if (!DayActive) StartDay(sor, local, time);

            // A dead local player gets the meter zeroed, effects removed and nothing more until
            // the day ends.
            if (local.isPlayerDead)
            {
                if (!_deadToday)
                {
                    _deadToday = true;
                    Meter.Reset();
                    StopCurrentHard();
                    Fx.DestroyAll();
                    Plugin.Debug("Local player died: meter 0, nothing more today");
                }
                Situation = Situation.Inactive;
                return;
            }
            // Alive but not yet controlled: skip the tick without touching state.
            if (!local.isPlayerControlled) return;     // still connecting

            // The level cache is built only 15 s after landing; TryBuild is called every tick
            // after that.
            if (time - _grace.LandedAt > 15f) LevelCache.TryBuild();

            bool inside = local.isInsideFactory;
            // Entering the facility restarts the entry part of the grace timer.
            if (inside && !_wasInside) _grace.EnteredAt = time;
            _wasInside = inside;

            _danger = Danger(local, time);

            // Partition by the game's own controlled/dead flags.
            PlayerControllerB[] all = sor.allPlayerScripts;
            EnsureArrays(all.Length);
            _living.Clear(); _connected.Clear();
            for (int i = 0; i < all.Length; i++)
            {
                PlayerControllerB o = all[i];
                if (o == null || o == local) continue;
                // A slot counts if it holds a controlled or dead player who did not disconnect;
                // other slots lose their regroup timer.
                bool reserved = (o.isPlayerControlled || o.isPlayerDead) && !o.disconnectedMidGame;
                if (!reserved) { _regroupTimer[i] = 0f; continue; }
                _connected.Add(i);
                if (o.isPlayerControlled && !o.isPlayerDead) _living.Add(i);
            }
            if (_connected.Count > 0 || sor.connectedPlayersAmount > 0) _hadOthersToday = true;

            EnvOnly = false;
            bool frozen = false;
            // No living teammates; nobodyEver further means nobody else has been seen all day.
            bool noFriendsMode = _living.Count == 0;
            bool nobodyEver = noFriendsMode && !_hadOthersToday;
            if (noFriendsMode)
            {
                if (nobodyEver)
                {
                    // Solo mode off and nobody else ever here: stay inactive and stop any auto
                    // effect.
                    if (Cfg.SoloMode.Value == SoloModeOption.Off) { Situation = Situation.Inactive; Meter.Reset(); if (_current != null && !_currentForced) StopCurrent(0.3f); return; }
                    EnvOnly = true;
                }
                else switch (Cfg.FriendDeadMode.Value)
                {
                    case FriendDeadModeOption.EnvironmentOnly: EnvOnly = true; break;
                    // FriendDeadMode Off freezes the meter while inside; the All option falls
                    // through with no change here.
                    case FriendDeadModeOption.Off: frozen = true; break;
                }
            }

            // Stays infinite unless teammates are measured; alone with nobody ever, the
            // MinDistance setting is passed to the meter as the distance.
            float nearest = float.PositiveInfinity;
            bool regrouped = false;
            Situation s;
            // Outside the facility the situation is always Outside and all regroup timers reset.
            if (!inside) { s = Situation.Outside; ClearRegroupTimers(); }
            else if (frozen) { s = Situation.Frozen; }
            else if (noFriendsMode)
            {
                s = Situation.Alone;
                if (nobodyEver) nearest = Cfg.MinDistance.Value;
            }
            else
            {
                s = EvaluateCompany(local, all, dt, out nearest, out regrouped);
            }

            // Only the first regrouped tick drains the meter, restarts grace and scheduling, and
            // stops a non-forced effect.
            if (regrouped && !_wasRegrouped)
            {
                Meter.StartRegroupDrain();
                _grace.RegroupAt = time;
                _sched.Reset();
                if (_current != null && !_currentForced) StopCurrent(0.3f);
                Plugin.Debug("Regrouped: meter " + Meter.Level.ToString("0") + " -> 0");
            }
            _wasRegrouped = regrouped;
            Situation = s;

            // Settings are copied into _ms every tick so config edits take effect at once.
            Cfg.FillMeter(_ms);
            Meter.Step(s, dt, nearest, _ms);

            int tier = MeterMath.Tier(Meter.Level);
            if (tier != _lastTier)
            {
                Plugin.Debug("Meter tier " + tier + " (level " + Meter.Level.ToString("0") + ", " + s + ")");
                _lastTier = tier;
            }

            // A running, not yet stopping effect is stopped for danger unless it ignores danger,
            // or for leaving the facility unless it is forced or does not need the inside.
            if (_current != null && !_current.Done && !_currentStopping)
            {
                string why = null;
                if (!_currentIgnoreDanger && _danger != null) why = _danger;
                else if (!_currentForced && !inside && NeedsInside(_current.Def)) why = "left the facility";
                if (why != null) { Plugin.Debug("Stopping " + _current.Def.Id + ": " + why); StopCurrent(0.3f); }
            }

            // Effects are only started inside the facility and not while frozen.
            if (!inside || frozen) return;

            FillCtx(local);

            // From tier 2 a voice request is made for the current copy target.
            if (tier >= 2 && !EnvOnly && _ctx.Copy != null) Voice.Request(local, _ctx.Copy);

            // Auto effects need: no effect running, alone, tier 1 or more, no danger, suppression
            // over, grace passed, the daily limit not hit, the scheduler due, and a random roll
            // under the intensity chance.
            if (_current == null && s == Situation.Alone && tier >= 1
                && _danger == null && time >= _suppressUntil && _grace.Passed(time)
                && Book.AutoToday < Cfg.MaxPerDay.Value
                && _sched.RollDue(time) && Fx.Rng.NextDouble() < PacingMath.RollChance(Cfg.Intensity.Value))
            {
                TryAuto(tier, time);
            }
        }

        /// <summary>
        /// Grows the per-slot arrays to the player count; they never shrink, and Array.Resize keeps
        /// existing values.
        /// </summary>
        private void EnsureArrays(int n)
        {
            if (_regroupTimer.Length >= n) return;
            Array.Resize(ref _regroupTimer, n);
            Array.Resize(ref _los, n);
        }

        private void ClearRegroupTimers() { for (int i = 0; i < _regroupTimer.Length; i++) _regroupTimer[i] = 0f; }

        // ------------------------------------------------------ proximity/LOS

        private Situation EvaluateCompany(PlayerControllerB local, PlayerControllerB[] all, float dt,
                                          out float nearest, out bool regrouped)
        {
            // A teammate inside counts as company if within 5 m, within MinDistance, seen within
            // LosRange, speaking within VoiceRange, or the walkie speaker; one outside counts only
            // as the walkie speaker. Regrouped wins over Company, which wins over Alone.
            nearest = float.PositiveInfinity;
            regrouped = false;
            bool company = false;
            Vector3 origin = local.transform.position;
            Camera cam = local.gameplayCamera;

            // The walkie exception: only while hearing someone through a walkie.
            bool usingWalkie = HearingWalkie(local);
            // If the local player hears a walkie but no speaker is found, every living teammate
            // counts as the speaker.
            PlayerControllerB walkieSpeaker = usingWalkie ? WalkieSpeaker(local) : null;

            // With living slots [1, 3, 4] and cursor 5, slot 5 % 3 = 2 is chosen, so slot 4 gets
            // the raycast this tick.
            int coneSlot = _living.Count > 0 ? _living[_losCursor++ % _living.Count] : -1;
            float bestDist = float.PositiveInfinity;
            PlayerControllerB best = null;

            foreach (int i in _living)
            {
                PlayerControllerB f = all[i];
                float d = Vector3.Distance(origin, f.transform.position);
                bool isSpeaker = usingWalkie && (walkieSpeaker == null || walkieSpeaker == f);
                // Teammates outside never add to nearest or regroup.
                if (!f.isInsideFactory)
                {
                    _regroupTimer[i] = 0f;
                    _los[i] = false;
                    if (isSpeaker)
                    {
                        company = true;
                        if (d < bestDist) { bestDist = d; best = f; }
                    }
                    continue;
                }
                if (d < nearest) nearest = d;
                if (d > LosRange) _los[i] = false;
                else if (i == coneSlot && cam != null) _los[i] = Fx.Clear(cam.transform.position, f.transform.position + Vector3.up * 1.5f);
                // Proximity needs 5 m, or RegroupDistance plus line of sight.
                bool proximity = d <= 5f || (d <= Cfg.RegroupDistance.Value && _los[i]);
                // Proximity must hold without a break: at 0.25 s ticks, six ticks in a row reach
                // the 1.5 s RegroupHold.
                _regroupTimer[i] = proximity ? _regroupTimer[i] + dt : 0f;
                if (_regroupTimer[i] >= RegroupHold) regrouped = true;

                bool speaking = false;
                // Voice state errors count as not speaking.
                try
                {
                    VoicePlayerState vps = f.voicePlayerState;
                    speaking = vps != null && d <= Cfg.VoiceRange.Value && vps.IsSpeaking && !vps.IsLocallyMuted;
                }
                catch { }

                if (proximity || d <= Cfg.MinDistance.Value || (_los[i] && d <= LosRange) || isSpeaker || speaking)
                {
                    company = true;
                    if (d < bestDist) { bestDist = d; best = f; }
                }
            }

            // The nearest company teammate becomes the preferred copy target for CopyTarget.
            if (best != null) _lastCompany = best;

            if (regrouped) return Situation.Regrouped;
            if (!company) return Situation.Alone;
            return Situation.Company;
        }

        /// <summary>
        /// Tries the game's own hearing method first and, if it is absent or throws, falls back to
        /// scanning walkie-talkies.
        /// </summary>
        private static bool HearingWalkie(PlayerControllerB local)
        {
            if (!_hearingLooked)
            {
                _hearingLooked = true;
                try
                {
                    MethodInfo m = AccessTools.Method(typeof(PlayerControllerB), "PlayerIsHearingOthersThroughWalkieTalkie",
                        new[] { typeof(PlayerControllerB) });
                    // The open-instance delegate takes the player instance as its first argument;
                    // the call below passes local both as instance and argument.
                    if (m != null && m.ReturnType == typeof(bool))
                        _hearingWalkie = (Func<PlayerControllerB, PlayerControllerB, bool>)Delegate.CreateDelegate(
                            typeof(Func<PlayerControllerB, PlayerControllerB, bool>), m);
                }
                catch { _hearingWalkie = null; }
            }
            if (_hearingWalkie != null)
            {
                // A throwing delegate is dropped, and since _hearingLooked stays true the fallback
                // is used from then on.
                try { return _hearingWalkie(local, local); } catch { _hearingWalkie = null; }
            }
            // Fallback: holding a walkie while someone speaks into another one.
            if (!local.holdingWalkieTalkie) return false;
            List<WalkieTalkie> list = WalkieTalkie.allWalkieTalkies;
            if (list == null) return false;
            // The player's own walkie is skipped so speaking into it does not count as hearing
            // someone.
            WalkieTalkie own = local.currentlyHeldObjectServer as WalkieTalkie;
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null && list[i].clientIsHoldingAndSpeakingIntoThis && list[i] != own) return true;
            return false;
        }

        /// <summary>
        /// Returns the holder of the first walkie being spoken into by someone other than the local
        /// player, or null if none.
        /// </summary>
        private static PlayerControllerB WalkieSpeaker(PlayerControllerB local)
        {
            List<WalkieTalkie> list = WalkieTalkie.allWalkieTalkies;
            if (list == null) return null;
            for (int i = 0; i < list.Count; i++)
            {
                WalkieTalkie w = list[i];
                if (w != null && w.clientIsHoldingAndSpeakingIntoThis && w.playerHeldBy != null && w.playerHeldBy != local)
                    return w.playerHeldBy;
            }
            return null;
        }

        // ------------------------------------------------------ danger

        private string Danger(PlayerControllerB local, float now)
        {
            // Real danger restarts the quiet window; the other checks run only when there is none,
            // in this order, and the first match is the reason.
            string real = RealDanger(local);
            if (real != null) { _dangerAt = now; return real; }
            // Keeps effects blocked for QuietAfterDangerSeconds after the last real danger.
            if (now - _dangerAt < Cfg.QuietAfterDangerSeconds.Value) return "recent danger";
            if (local.inSpecialInteractAnimation) return "in an interaction";
            if (local.isClimbingLadder) return "on a ladder";

            if (now - MimicEndedAt < MimicQuiet) return "Mimic+ radio";
            TimeOfDay tod = TimeOfDay.Instance;
            if (tod != null && tod.shipLeavingAlertCalled) return "ship leaving soon";
            if (now - AmbientSoundAt < AmbientQuiet) return "vanilla ambient sound";
            if (DncBridge.LocalEffectRunning()) return "DNC effect running";
            return null;
        }

        /// <summary>
        /// Returns a reason for immediate threats: enemy grab, low health, fear level, or enemies
        /// by type, distance and targeting.
        /// </summary>
        private static string RealDanger(PlayerControllerB local)
        {
            if (local.inAnimationWithEnemy != null) return "caught by an enemy";
            if (local.criticallyInjured || local.health <= 20) return "badly hurt";
            StartOfRound sor = StartOfRound.Instance;
            if (sor != null && sor.fearLevel >= Cfg.FearBlock.Value) return "afraid";

            RoundManager rm = RoundManager.Instance;
            if (rm == null || rm.SpawnedEnemies == null) return null;
            Vector3 p = local.transform.position;
            float r = Cfg.EnemyBlockRadius.Value;
            float chase = Cfg.ChaseBlockRadius.Value;
            bool inside = local.isInsideFactory;
            List<EnemyAI> list = rm.SpawnedEnemies;
            for (int i = 0; i < list.Count; i++)
            {
                EnemyAI e = list[i];
                if (e == null) continue;
                DressGirlAI dress = e as DressGirlAI;
                // A haunting ghost girl blocks effects before the dead check.
                if (dress != null && dress.hauntingPlayer == local) return "ghost girl haunting";
                if (e.isEnemyDead) continue;
                float d = Vector3.Distance(e.transform.position, p);
                if (e is MaskedPlayerEnemy && d <= MaskedRadius) return "masked nearby";
                // With the player inside, an enemy whose isOutside is false differs from inside,
                // so it counts within EnemyBlockRadius.
                if (e.isOutside != inside && d <= r) return "enemy nearby";
                // A targeting enemy blocks within ChaseBlockRadius, or at any distance while
                // moving toward the player.
                if (e.targetPlayer == local && (d <= chase || e.movingTowardsTargetPlayer)) return "being chased";
            }
            return null;
        }

        // ------------------------------------------------------ effects

        private static Effect Create(EffectDef d)
        {
            // Maps a definition to a fresh effect instance; an unmatched id gives null.
            switch (d.Id)
            {
                case EffectDefs.ItemDrop: return new ItemDropEffect { Def = d };
                case EffectDefs.Door: return new DoorEffect { Def = d };
                case EffectDefs.WalkieStatic: return new WalkieStaticEffect { Def = d };
                case EffectDefs.LightFlicker: return new LightFlickerEffect { Def = d };
                case EffectDefs.FootstepsBehind: return new FootstepsBehindEffect { Def = d };
                case EffectDefs.FootstepsAhead: return new FootstepsAheadEffect { Def = d };
                case EffectDefs.FriendItem: return new FriendItemEffect { Def = d };
                case EffectDefs.FlashlightStutter: return new FlashlightStutterEffect { Def = d };
                case EffectDefs.NameTag: return new NameTagEffect { Def = d };
                case EffectDefs.Silhouette: return new SilhouetteEffect { Def = d };
                case EffectDefs.NameCall: return new NameCallEffect { Def = d };
            }
            return null;
        }

        /// <summary>
        /// Only WalkieStatic and FlashlightStutter may run outside the facility.
        /// </summary>
        private static bool NeedsInside(EffectDef d)
        {
            return d.Id != EffectDefs.WalkieStatic && d.Id != EffectDefs.FlashlightStutter;
        }

        private void FillCtx(PlayerControllerB local)
        {
            _ctx.Local = local;
            _ctx.Cam = local.gameplayCamera;
            // In environment-only mode no copy target is chosen, so teammate effects are not
            // eligible.
            _ctx.Copy = EnvOnly ? null : CopyTarget(local);
        }

        // Most recent company first, otherwise any living other player; in All-dead mode a corpse can serve as the copy target.
        private PlayerControllerB CopyTarget(PlayerControllerB local)
        {
            // All mode: no living teammates and FriendDeadMode set to All, so dead but connected
            // players are allowed.
            bool allMode = _living.Count == 0 && Cfg.FriendDeadMode.Value == FriendDeadModeOption.All;
            if (CopyOk(_lastCompany, local, allMode)) return _lastCompany;
            if (CopyOk(_randomCopy, local, allMode)) return _randomCopy;
            PlayerControllerB[] all = StartOfRound.Instance.allPlayerScripts;
            List<int> pool = allMode ? _connected : _living;
            // A new random pick is made only when both kept targets fail CopyOk.
            _randomCopy = pool.Count > 0 ? all[pool[Fx.Rng.Next(pool.Count)]] : null;
            return CopyOk(_randomCopy, local, allMode) ? _randomCopy : null;
        }

        /// <summary>
        /// Rejects null, the local player and disconnected players; then all mode accepts living or
        /// dead, otherwise only living and controlled.
        /// </summary>
        private static bool CopyOk(PlayerControllerB p, PlayerControllerB local, bool allMode)
        {
            if (p == null || p == local || p.disconnectedMidGame) return false;
            return allMode ? (p.isPlayerControlled || p.isPlayerDead) : (p.isPlayerControlled && !p.isPlayerDead);
        }

        /// <summary>
        /// Cheap config and book checks for auto firing; cooldown is the definition's cooldown
        /// times CooldownScale.
        /// </summary>
        private bool Eligible(EffectDef d, int tier, float now)
        {
            if (!Cfg.EffectOn[d.Id].Value || Cfg.EffectWeight[d.Id].Value <= 0f || Book.IsBroken(d.Id)) return false;
            if (d.Tier > tier) return false;
            if (EnvOnly && !d.Environment) return false;
            if (d.NeedsTeammate && _ctx.Copy == null) return false;
            if (!Book.CooldownPassed(d.Id, now, d.Cooldown * Cfg.CooldownScale.Value)) return false;
            if (d.DayCap > 0 && Book.CountToday(d.Id) >= d.DayCap) return false;
            return true;
        }

        /// <summary>
        /// A throwaway instance runs Precheck for each eligible definition; a new instance is made
        /// for the chosen one before Start.
        /// </summary>
        private void TryAuto(int tier, float now)
        {
            _cands.Clear(); _weights.Clear();
            foreach (EffectDef d in EffectDefs.All)
            {
                if (!Eligible(d, tier, now)) continue;
                string why;
                try { why = Create(d).Precheck(_ctx); }
                catch (Exception e) { Break(d, e); continue; }
                if (!string.IsNullOrEmpty(why)) continue;
                _cands.Add(d); _weights.Add(Cfg.EffectWeight[d.Id].Value);
            }
            // Up to three weighted picks; a pick whose Start refuses or throws is removed and
            // another is tried.
            for (int attempt = 0; attempt < 3 && _cands.Count > 0; attempt++)
            {
                int i = PacingMath.PickWeighted(_weights, Fx.Rng.NextDouble());
                // A negative index from PickWeighted ends the attempt with no effect.
                if (i < 0) return;
                EffectDef d = _cands[i];
                Effect eff = Create(d);
                string why;
                try { why = eff.Start(_ctx); }
                catch (Exception e) { try { eff.Cleanup(); } catch { } Break(d, e); why = "error"; }
                if (string.IsNullOrEmpty(why)) { Begin(eff, true, false, false, now); return; }
                Plugin.Debug("Skipped " + d.Id + ": " + why);
                // Both lists are removed at the same index so weights stay aligned.
                _cands.RemoveAt(i); _weights.RemoveAt(i);
            }
        }

        /// <summary>
        /// Records the effect as current, logs it in the book and computes the gap the scheduler
        /// gets when it ends.
        /// </summary>
        private void Begin(Effect eff, bool auto, bool forced, bool ignoreDanger, float now)
        {
            _current = eff;
            _currentForced = forced;
            _currentIgnoreDanger = ignoreDanger;
            _currentStopping = false;
            Book.Fired(eff.Def.Id, now, auto);
            // The gap uses the meter level at start, the two gap settings, intensity and a random
            // draw.
            _pendingGap = PacingMath.Gap(Meter.Level, Cfg.GlobalGapStart.Value, Cfg.GlobalGapEnd.Value,
                                         Cfg.Intensity.Value, Fx.Rng.NextDouble());
            Plugin.Debug("Effect " + eff.Def.Id + (auto ? "" : " (triggered)") + " at level " + Meter.Level.ToString("0")
                + (_ctx.Copy != null ? ", copying " + _ctx.Copy.playerUsername : "") + "; next gap " + _pendingGap.ToString("0") + " s");
        }

        /// <summary>
        /// Normal end: cleanup errors are ignored and the scheduler is told the end time and the
        /// stored gap.
        /// </summary>
        private void EndCurrent()
        {
            try { _current.Cleanup(); } catch { }
            _current = null;
            _sched.OnEffectEnded(Time.time, _pendingGap);
        }

        /// <summary>
        /// Soft stop: the effect keeps getting frames until Done, and then Update ends it normally.
        /// </summary>
        private void StopCurrent(float fade)
        {
            if (_current == null || _currentStopping) return;
            _currentStopping = true;
            try { _current.Stop(fade); } catch (Exception e) { BreakCurrent(e); }
        }

        /// <summary>
        /// Immediate stop with cleanup; the scheduler is not notified.
        /// </summary>
        private void StopCurrentHard()
        {
            if (_current == null) return;
            try { _current.Stop(0f); } catch { }
            try { _current.Cleanup(); } catch { }
            _current = null;
        }

        /// <summary>
        /// _current is cleared before cleanup, so a throwing Cleanup still leaves no current
        /// effect.
        /// </summary>
        private void BreakCurrent(Exception e)
        {
            Effect eff = _current;
            _current = null;
            if (eff == null) return;
            try { eff.Cleanup(); } catch { }
            Break(eff.Def, e);
        }

        /// <summary>
        /// Disabled ids fail Eligible and Trigger for the rest of the day.
        /// </summary>
        private void Break(EffectDef d, Exception e)
        {
            Book.MarkBroken(d.Id);
            Plugin.Warn("effect-" + d.Id, "Isolation effect " + d.Id + " failed and is off for the rest of the day: " + e);
        }

        // ------------------------------------------------------ day

        private void StartDay(StartOfRound sor, PlayerControllerB local, float now)
        {
            // Resets all per-day state; _hadOthersToday starts true if the game already counts
            // connected players.
            DayActive = true;
            Meter.Reset();
            _grace.Reset(now);
            _sched.Reset();
            Book.ResetDay();
            _deadToday = false;
            _hadOthersToday = sor.connectedPlayersAmount > 0;
            _wasInside = local.isInsideFactory;
            if (_wasInside) _grace.EnteredAt = now;
            _wasRegrouped = false;
            _lastCompany = null;
            _randomCopy = null;
            _lastTier = 0;
            _dangerAt = -999f;
            // Stale sight and regroup data from the last day is cleared.
            Array.Clear(_regroupTimer, 0, _regroupTimer.Length);
            Array.Clear(_los, 0, _los.Length);
            LevelCache.Clear();
            Voice.ResetDay();
            Plugin.Debug("Day started");
        }

        private void EndDay(string why)
        {
            // Tears down effects, visuals and voice, and zeroes the meter; the next qualifying
            // tick runs StartDay again.
            DayActive = false;
            StopCurrentHard();
            Fx.DestroyAll();
            Visuals.ClearDay();
            Voice.EndDayCleanup();
            LevelCache.Clear();
            Meter.Reset();
            _lastCompany = null;
            _randomCopy = null;
            Situation = Situation.Inactive;
            Plugin.Debug("Day ended (" + why + ")");
        }

        private void OnDestroy()
        {
            // Exceptions are swallowed so teardown cannot throw during destruction.
            try { EndDay("unloaded"); } catch { }
        }

        // ------------------------------------------------------ test trigger

        private void CheckTestTrigger()
        {
            // A config value other than empty or "None" fires that effect once, forced but not
            // ignoring danger.
            string id = Cfg.TriggerNow.Value;
            if (string.IsNullOrEmpty(id) || id == "None") return;
            // Reset before triggering so it fires only once even if Trigger throws.
            Cfg.TriggerNow.Value = "None";
            string result = Trigger(id, true, false);
            Plugin.Log.LogInfo("TriggerNow " + id + ": " + (result.Length == 0 ? "fired" : result));
        }

        // ------------------------------------------------------ public API

        internal bool Available
        {
            // Also false once the error budget is spent.
            get { return Cfg.Enabled.Value && DayActive && _local != null && !_local.isPlayerDead && _local.isPlayerControlled && _errors < 30; }
        }

        /// <summary>
        /// Extends suppression only: at time 100 with suppression to 110, Suppress(5) gives 105 and
        /// is ignored; negative seconds count as zero.
        /// </summary>
        internal void Suppress(float seconds) { float t = Time.time + Mathf.Max(0f, seconds); if (t > _suppressUntil) _suppressUntil = t; }

        // Any managed effect by id, respecting enablement. force: skips the situation, tier, grace, cooldown and day-cap checks. Returns "" on success, otherwise a reason.
        internal string Trigger(string effectId, bool force, bool ignoreDanger)
        {
            // Checks run from cheapest to costliest; the first failure is returned as the reason.
            EffectDef d = EffectDefs.Get(effectId);
            if (d == null) return "unknown effect";
            if (!Available) return "not available";
            PlayerControllerB local = _local;
            float now = Time.time;

            if (Book.IsBroken(d.Id)) return "effect disabled after an error";
            if (!Cfg.EffectOn[d.Id].Value) return "effect off in config";
            // This check holds even when forced.
            if (NeedsInside(d) && !local.isInsideFactory) return "not inside";

            if (!force)
            {
                if (Situation != Situation.Alone) return "not alone";
                if (MeterMath.Tier(Meter.Level) < d.Tier) return "tier not reached";
                if (!_grace.Passed(now)) return "grace";
                if (!Book.CooldownPassed(d.Id, now, d.Cooldown * Cfg.CooldownScale.Value)) return "cooldown";
                if (d.DayCap > 0 && Book.CountToday(d.Id) >= d.DayCap) return "day cap";
                if (EnvOnly && !d.Environment) return "environment effects only";
            }

            // Danger is checked even when forced unless ignoreDanger is set.
            if (!ignoreDanger)
            {
                string danger = Danger(local, now);
                if (danger != null) return danger;
            }

            FillCtx(local);
            // FillCtx runs first so the copy target is current.
            if (d.NeedsTeammate && _ctx.Copy == null) return "no teammate to copy";

            // A forced trigger replaces a running effect at once; an unforced one is refused.
            if (_current != null)
            {
                if (!force) return "another effect is running";
                StopCurrentHard();
            }

            // Any exception from Precheck or Start cleans up and disables the effect for the day.
            Effect eff = Create(d);
            try
            {
                string why = eff.Precheck(_ctx);
                if (!string.IsNullOrEmpty(why)) return why;
                string fail = eff.Start(_ctx);
                if (!string.IsNullOrEmpty(fail)) return fail;
            }
            catch (Exception e) { try { eff.Cleanup(); } catch { } Break(d, e); return "error"; }

            // Logged as triggered; forced and ignoreDanger decide how Tick may stop it.
            Begin(eff, false, force, ignoreDanger, now);
            return "";
        }

        // ------------------------------------------------------ meter bar

        private MeterBar _bar;
    }

    // Plain GUI texture bar.
    internal sealed class MeterBar : MonoBehaviour
    {
        /// <summary>
        /// Set by Runner.Awake; the bar draws nothing while null.
        /// </summary>
        internal Runner Runner;
        /// <summary>
        /// Turning off GUI layout skips the layout pass, since the bar only draws fixed rectangles.
        /// </summary>
        private void Awake() { useGUILayout = false; }
        private void OnGUI()
        {
            // Draws only on the repaint event so textures are not drawn for input events.
            if (Runner == null || Event.current.type != EventType.Repaint) return;
            const float w = 120f, h = 6f;
            float x = 12f, y = 12f;
            // Top left is the default; the other corners shift x, y or both to 12 px from the
            // edges.
            switch (Cfg.MeterCorner.Value)
            {
                case MeterCornerOption.TopRight: x = Screen.width - w - 12f; break;
                case MeterCornerOption.BottomLeft: y = Screen.height - h - 12f; break;
                case MeterCornerOption.BottomRight: x = Screen.width - w - 12f; y = Screen.height - h - 12f; break;
            }
            float level = Runner.Meter.Level;
            var prev = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, 0.6f);
            GUI.DrawTexture(new Rect(x, y, w, h), Texture2D.whiteTexture);
            Color c;
            switch (MeterMath.Tier(level))
            {
                case 1: c = new Color(0.95f, 0.85f, 0.2f); break;
                case 2: c = new Color(1f, 0.55f, 0.1f); break;
                case 3: c = new Color(0.9f, 0.15f, 0.1f); break;
                default: c = new Color(0.7f, 0.7f, 0.7f); break;
            }
            c.a = 0.6f;
            GUI.color = c;
            // Width scales with the level: a level half of MeterMath.Max gives a 60 px fill over
            // the 120 px background.
            GUI.DrawTexture(new Rect(x, y, w * level / MeterMath.Max, h), Texture2D.whiteTexture);
            GUI.color = prev;
        }
    }
}
