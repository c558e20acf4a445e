/*
 * Fetches a short clip of one teammate's voice for a name call on this PC, and on the host routes
 * those fetches. Request sends ReqMsg to the host; Serve answers itself when the host is the
 * speaker, otherwise relays Fetch2Msg to the speaker's PC, whose OnFetch2 returns its sharing
 * level and a Mirage pick on ShareMsg. Finish then picks a Mimic+ clip, the Mirage bytes or
 * nothing, and Deliver returns it on ClipMsg or straight to OnClip. OnClip decodes on a pool
 * thread; Tick turns results into AudioClips and expires waits. ResetDay and EndDayCleanup clear
 * per-day state.
 */
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Isolation
{
    internal static class Voice
    {
        /// <summary>
        /// Both ends must use the same message names, or the handlers registered in
        /// EnsureRegistered never fire.
        /// </summary>
        private const string ReqMsg = "talvotor.isolation.voicereq";
        private const string FetchMsg = "talvotor.isolation.voicefetch";
        private const string ClipMsg = "talvotor.isolation.voiceclip";
        private const string Fetch2Msg = "talvotor.isolation.voicefetch2";
        private const string ShareMsg = "talvotor.isolation.voiceshare";
        /// <summary>
        /// Sent as the length field on ClipMsg to mark a refusal, as distinct from 0, which means
        /// no clip.
        /// </summary>
        private const int NotAllowed = -1;
        /// <summary>
        /// 48 KiB; every clip payload is capped at this when sent and rejected above it when
        /// received, and MirageFiles skips larger files.
        /// </summary>
        internal const int MaxBytes = 49152;
        private const float Timeout = 10f;
        /// <summary>
        /// Shorter than Timeout, so an unanswered relay is normally answered with "no clip" before
        /// the requester's own wait runs out and sets _gaveUpToday.
        /// </summary>
        private const float RelayTimeout = 8f;
        /// <summary>
        /// Counts requests sent, not clips received.
        /// </summary>
        private const int MaxFetchesPerDay = 2;

        private static int _nextReq = 1;
        /// <summary>
        /// -1 means no request is outstanding; only one request is in flight at a time.
        /// </summary>
        private static int _pendingReq = -1;
        private static int _pendingSpeaker = -1;
        /// <summary>
        /// Remembers which manager holds the handlers, so a new session's manager gets them
        /// registered again and the same one is skipped.
        /// </summary>
        private static CustomMessagingManager _registeredOn;
        /// <summary>
        /// Keyed by the speaker's index in allPlayerScripts.
        /// </summary>
        private static readonly Dictionary<int, AudioClip> Clips = new Dictionary<int, AudioClip>();
        private static int _fetchesToday;
        private static float _pendingUntil;
        private static bool _gaveUpToday;

        // Host-side relays waiting for a speaker's own PC to make its one Mirage pick.
        private sealed class Relay
        {
            /// <summary>
            /// Id is the host's own relay number sent to the speaker; ReqId is the requester's
            /// number, echoed back in the answer.
            /// </summary>
            public int Id;
            public int ReqId;
            public int Speaker;
            public int Target;
            public bool AllowMirage;
            /// <summary>
            /// NetworkManager.ServerClientId (0) when the host itself asked, which makes Deliver
            /// call OnClip directly.
            /// </summary>
            public ulong Requester;
            /// <summary>
            /// OnShareMsg accepts the answer only from this client.
            /// </summary>
            public ulong SpeakerClient;
            public float Until;
        }
        private static readonly List<Relay> Relays = new List<Relay>();
        private static int _nextRelay = 1;

        public static void EnsureRegistered()
        {
            NetworkManager m = NetworkManager.Singleton;
            // Does nothing until networking is listening; must run before any of these messages
            // can be handled.
            if (m == null || !m.IsListening || m.CustomMessagingManager == null || ReferenceEquals(_registeredOn, m.CustomMessagingManager)) return;
            _registeredOn = m.CustomMessagingManager;
            m.CustomMessagingManager.RegisterNamedMessageHandler(ReqMsg, OnReq);
            m.CustomMessagingManager.RegisterNamedMessageHandler(FetchMsg, OnFetch);
            m.CustomMessagingManager.RegisterNamedMessageHandler(ClipMsg, OnClipMsg);
            m.CustomMessagingManager.RegisterNamedMessageHandler(Fetch2Msg, OnFetch2);
            m.CustomMessagingManager.RegisterNamedMessageHandler(ShareMsg, OnShareMsg);
        }

        public static void ResetDay()
        {
            // Destroys cached clips that were never used; used ones were moved out of Clips by
            // ClipUsed.
            foreach (AudioClip c in Clips.Values)
            {
                if (c != null) UnityEngine.Object.Destroy(c);
            }
            Clips.Clear();
            _pendingReq = -1;
            _pendingSpeaker = -1;
            _fetchesToday = 0;
            _gaveUpToday = false;
            Relays.Clear();
            // Decoded is filled by worker threads, so it is cleared under the same lock.
            lock (Lock)
            {
                Decoded.Clear();
            }
            // Used clips are NOT destroyed here: the name-call clip may still
            // be playing at day start. EndDayCleanup (orbit) destroys them.
        }

        private static int IndexOf(PlayerControllerB pc)
        {
            StartOfRound round = StartOfRound.Instance;
            if (round == null || round.allPlayerScripts == null || pc == null) return -1;
            // -1 when the player is not in the roster.
            return Array.IndexOf(round.allPlayerScripts, pc);
        }

        public static AudioClip ClipFor(PlayerControllerB speaker)
        {
            int i = IndexOf(speaker);
            AudioClip clip;
            return i >= 0 && Clips.TryGetValue(i, out clip) ? clip : null;
        }

        // Once a name-call clip has been used for a name call, it is destroyed
        // at the next orbit. Until then it stays cached.
        private static readonly List<AudioClip> UsedClips = new List<AudioClip>();

        public static void ClipUsed(PlayerControllerB speaker)
        {
            int i = IndexOf(speaker);
            AudioClip clip;
            if (i < 0 || !Clips.TryGetValue(i, out clip)) return;
            // Removing it from Clips means ClipFor won't return it again and ResetDay won't
            // destroy it while it may still play.
            Clips.Remove(i);
            UsedClips.Add(clip);
        }

        public static void EndDayCleanup()
        {
            foreach (AudioClip c in UsedClips)
            {
                if (c != null) UnityEngine.Object.Destroy(c);
            }
            UsedClips.Clear();
            // Used clips are destroyed first, then the day's other state is reset.
            ResetDay();
        }

        public static void Request(PlayerControllerB local, PlayerControllerB speaker)
        {
            // One request at a time, at most two a day, none after a timeout today.
            if (_gaveUpToday || _pendingReq >= 0 || _fetchesToday >= MaxFetchesPerDay) return;
            if (!Cfg.EffectOn[EffectDefs.NameCall].Value) return;
            int speakerIndex = IndexOf(speaker);
            int targetIndex = IndexOf(local);
            // A clip already cached for this speaker makes another request pointless.
            if (speakerIndex < 0 || targetIndex < 0 || Clips.ContainsKey(speakerIndex)) return;
            NetworkManager m = NetworkManager.Singleton;
            if (m == null || !m.IsListening) return;
            // Resolves the decoder here on the main thread instead of first on the decode worker.
            OpusDecode.Prepare();
            // Counted before the answer, so failed or refused requests use up the day's allowance
            // too.
            _fetchesToday++;

            _pendingReq = _nextReq++;
            _pendingSpeaker = speakerIndex;
            _pendingUntil = Time.time + Timeout;
            bool allowMirage = Cfg.MirageFallback.Value;
            Plugin.Debug("Voice: asking for a name-call clip of player " + speakerIndex);
            // The host asks itself: Serve gets requester 0ul, so the answer goes straight to
            // OnClip.
            if (m.IsServer)
            {
                Serve(0ul, _pendingReq, speakerIndex, targetIndex, allowMirage);
                return;
            }
            // Three ints and a byte need 13 bytes, within the 16 reserved.
            using (FastBufferWriter w = new FastBufferWriter(16, Unity.Collections.Allocator.Temp))
            {
                w.WriteValueSafe(_pendingReq);
                w.WriteValueSafe(speakerIndex);
                w.WriteValueSafe(targetIndex);
                byte allowMirageByte = (byte)(allowMirage ? 1 : 0);
                w.WriteValueSafe(allowMirageByte);
                m.CustomMessagingManager.SendNamedMessage(ReqMsg, NetworkManager.ServerClientId, w, NetworkDelivery.Reliable);
            }
        }

        // ---- Host side -------------------------------------------------

        private static void OnReq(ulong sender, FastBufferReader r)
        {
            try
            {
                NetworkManager m = NetworkManager.Singleton;
                // Only the host serves requests.
                if (m == null || !m.IsServer) return;
                r.ReadValueSafe(out int reqId);
                r.ReadValueSafe(out int speakerIndex);
                r.ReadValueSafe(out int targetIndex);
                r.ReadValueSafe(out byte allowMirageByte);
                // A host with Isolation switched off answers "no clip" at once instead of letting
                // the requester time out.
                if (!Cfg.Enabled.Value)
                {
                    Deliver(sender, reqId, null);
                    return;
                }
                Serve(sender, reqId, speakerIndex, targetIndex, allowMirageByte != 0);
            }
            catch (Exception e)
            {
                Plugin.Warn("voice-req", "Voice request handling failed: " + e.Message);
            }
        }

        private static void Serve(ulong requester, int reqId, int si, int ti, bool allowMirage)
        {
            StartOfRound round = StartOfRound.Instance;
            NetworkManager m = NetworkManager.Singleton;
            // Indexes come off the wire, so both are bounds-checked before use.
            if (round == null || m == null || round.allPlayerScripts == null ||
                si < 0 || ti < 0 || si >= round.allPlayerScripts.Length || ti >= round.allPlayerScripts.Length)
            {
                Deliver(requester, reqId, null);
                return;
            }
            PlayerControllerB speaker = round.allPlayerScripts[si];
            PlayerControllerB target = round.allPlayerScripts[ti];
            if (speaker == null || target == null) { Deliver(requester, reqId, null); return; }
            // With Mirage not allowed and no Mimic+ name clip, no source could supply a clip, so
            // the speaker isn't asked.
            if (!allowMirage && !MimicBridge.HasGatedNameClip) { Deliver(requester, reqId, null); return; }

            // The host is a player too: if the speaker is this PC, answer locally.
            if (speaker == round.localPlayerController)
            {
                byte level = VoiceShare.WireLevel; // the host's own consent
                // The disk is read only when the host has given consent and Mirage use is allowed.
                byte[] own = level > 0 && allowMirage ? MirageFiles.Pick() : null;
                Finish(requester, reqId, speaker, target, allowMirage, level, own);
                return;
            }

            // A slot that is neither player-controlled nor dead gets "no clip".
            if (!speaker.isPlayerControlled && !speaker.isPlayerDead)
            {
                Deliver(requester, reqId, null);
                return;
            }
            // Relay to the speaker's own PC: their Mirage recordings live on their disk.
            Relay relay = new Relay
            {
                Id = _nextRelay++,
                ReqId = reqId,
                Requester = requester,
                Speaker = si,
                Target = ti,
                AllowMirage = allowMirage,
                SpeakerClient = speaker.actualClientId,
                Until = Time.time + RelayTimeout
            };
            // Kept until the speaker answers or Tick expires it after RelayTimeout.
            Relays.Add(relay);
            using (FastBufferWriter w = new FastBufferWriter(8, Unity.Collections.Allocator.Temp))
            {
                w.WriteValueSafe(relay.Id);
                byte allowMirageByte = (byte)(allowMirage ? 1 : 0);
                w.WriteValueSafe(allowMirageByte);
                // Sent only to the speaker's client, whose OnFetch2 answers on ShareMsg.
                m.CustomMessagingManager.SendNamedMessage(Fetch2Msg, relay.SpeakerClient, w, NetworkDelivery.Reliable);
            }
        }

        private static void Finish(ulong requester, int reqId, PlayerControllerB speaker, PlayerControllerB target, bool allowMirage, byte level, byte[] mirage)
        {
            int speakerIndex = IndexOf(speaker);
            // Level 0 is answered as an explicit refusal so the requester stops waiting at once.
            if (level == 0)
            {
                Plugin.Debug("Voice: player " + speakerIndex + " hasn't allowed voice sharing");
                DeliverRefused(requester, reqId);
                return;
            }
            // From sharing level 2 on, a Mimic+ name clip of the speaker is
            // preferred over the Mirage fallback. We never store or synthesise
            // the voice ourselves.
            if (level >= ShareRules.LevelMirageAndMimic && MimicBridge.HasGatedNameClip)
            {
                // Mimic+ is looked up by both speaker and target.
                byte[] own = MimicBridge.NameClip(MimicBridge.KeyOf(speaker), MimicBridge.KeyOf(target));
                // An empty or oversized Mimic+ clip counts as none and falls through to the Mirage
                // bytes.
                if (own != null && (own.Length == 0 || own.Length > MaxBytes)) own = null;
                if (own != null)
                {
                    Plugin.Debug("Voice: Mimic+ name clip for player " + speakerIndex);
                    Deliver(requester, reqId, own);
                    return;
                }
            }
            if (allowMirage && mirage != null && mirage.Length > 0 && mirage.Length <= MaxBytes)
            {
                Deliver(requester, reqId, mirage);
                return;
            }
            Deliver(requester, reqId, null);
        }

        // An explicit "no clip": answered at once, not left to time out.
        private static void DeliverRefused(ulong requester, int reqId)
        {
            // -1 means refused rather than no file.
            if (requester == NetworkManager.ServerClientId)
            {
                // The host's own request is answered in-process; no message is sent.
                OnClip(reqId, null, true);
                return;
            }
            SendClip(requester, reqId, null, true);
        }

        private static void Deliver(ulong requester, int reqId, byte[] bytes)
        {
            if (requester == NetworkManager.ServerClientId)
            {
                OnClip(reqId, bytes, false);
                return;
            }
            SendClip(requester, reqId, bytes, false);
        }

        private static void SendClip(ulong to, int id, byte[] bytes, bool refused)
        {
            NetworkManager m = NetworkManager.Singleton;
            if (m == null || !m.IsListening) return;
            // n is 0 for a refusal or null bytes, otherwise the length capped at MaxBytes.
            int n = refused || bytes == null ? 0 : Math.Min(bytes.Length, MaxBytes);
            using (FastBufferWriter w = new FastBufferWriter(16 + n, Unity.Collections.Allocator.Temp))
            {
                w.WriteValueSafe(id);
                // For example, a 30000-byte clip writes 30000 and then the bytes; a refusal writes
                // -1 and no bytes.
                int len = refused ? NotAllowed : n;
                w.WriteValueSafe(len);
                if (n > 0) w.WriteBytesSafe(bytes, n);
                // Fragmented delivery lets payloads up to MaxBytes span more than one packet.
                m.CustomMessagingManager.SendNamedMessage(ClipMsg, to, w, NetworkDelivery.ReliableFragmentedSequenced);
            }
        }

        /// <summary>
        /// Answers a FetchMsg with this PC's own Mirage pick on ClipMsg, echoing the id; with no
        /// consent it sends a refusal instead.
        /// </summary>
        private static void OnFetch(ulong sender, FastBufferReader r)
        {
            try
            {
                if (sender != NetworkManager.ServerClientId) return;
                r.ReadValueSafe(out int id);
                bool enabled = VoiceShare.WireLevel > 0;
                SendClip(sender, id, enabled ? MirageFiles.Pick() : null, !enabled);
            }
            catch (Exception e)
            {
                Plugin.Debug("Voice fetch failed: " + e.Message);
            }
        }

        // The host asks this PC to pick from its own Mirage recordings. Only the
        // host may ask.
        private static void OnFetch2(ulong sender, FastBufferReader r)
        {
            try
            {
                // Only the host may ask this PC for its recordings.
                if (sender != NetworkManager.ServerClientId) return;
                r.ReadValueSafe(out int relayId);
                r.ReadValueSafe(out byte allowMirageByte);
                byte level = VoiceShare.WireLevel; // the speaker's consent, on this PC
                // The disk is read only when this PC's player has consented and the host allows
                // Mirage.
                byte[] b = level > 0 && allowMirageByte != 0 ? MirageFiles.Pick() : null;
                int n = b == null ? 0 : Math.Min(b.Length, MaxBytes);
                if (level == 0) Plugin.Debug("Voice: a teammate's name call asked for my voice; not shared (" + ShareRules.Describe(VoiceShare.Effective) + ")");
                NetworkManager m = NetworkManager.Singleton;
                // Checked after the pick, so a pick made while networking stops is dropped unsent.
                if (m == null || !m.IsListening) return;
                // The answer carries the sharing level, so the host can tell a
                // refusal from a missing clip.
                using (FastBufferWriter w = new FastBufferWriter(16 + n, Unity.Collections.Allocator.Temp))
                {
                    w.WriteValueSafe(relayId);
                    // The level goes as a byte, matching the byte read in OnShareMsg.
                    w.WriteValueSafe(level);
                    w.WriteValueSafe(n);
                    if (n > 0) w.WriteBytesSafe(b, n);
                    m.CustomMessagingManager.SendNamedMessage(ShareMsg, NetworkManager.ServerClientId, w, NetworkDelivery.ReliableFragmentedSequenced);
                }
            }
            catch (Exception e)
            {
                Plugin.Debug("Voice fetch failed: " + e.Message);
            }
        }

        private static void OnShareMsg(ulong sender, FastBufferReader r)
        {
            try
            {
                NetworkManager m = NetworkManager.Singleton;
                if (m == null || !m.IsServer) return;
                r.ReadValueSafe(out int relayId);
                r.ReadValueSafe(out byte level);
                r.ReadValueSafe(out int n);
                byte[] bytes = null;
                // Bytes are read only for a nonzero level and a size within MaxBytes; otherwise
                // bytes stays null.
                if (level > 0 && n > 0 && n <= MaxBytes)
                {
                    bytes = new byte[n];
                    r.ReadBytesSafe(ref bytes, n);
                }
                // A level above LevelMirageAndMimic becomes 0 and is handled as a refusal by
                // Finish.
                if (level > ShareRules.LevelMirageAndMimic) level = 0; // anything malformed is "no"
                for (int i = 0; i < Relays.Count; i++)
                {
                    Relay relay = Relays[i];
                    // Both the relay id and the sending client must match, so one client cannot
                    // answer a relay meant for another.
                    if (relay.Id != relayId || relay.SpeakerClient != sender) continue;
                    // Removed before use, so a duplicate answer finds nothing to match.
                    Relays.RemoveAt(i);
                    StartOfRound round = StartOfRound.Instance;
                    // The roster is checked again, since it may have changed while the relay
                    // waited.
                    if (round == null || round.allPlayerScripts == null || relay.Speaker >= round.allPlayerScripts.Length || relay.Target >= round.allPlayerScripts.Length)
                    {
                        Deliver(relay.Requester, relay.ReqId, null);
                        return;
                    }
                    PlayerControllerB speaker = round.allPlayerScripts[relay.Speaker];
                    // The slot must still belong to the client that answered.
                    if (speaker == null || speaker.actualClientId != sender)
                    {
                        Deliver(relay.Requester, relay.ReqId, null);
                        return;
                    }
                    Finish(relay.Requester, relay.ReqId, speaker, round.allPlayerScripts[relay.Target], relay.AllowMirage, level, bytes);
                    return;
                }
            }
            catch (Exception e)
            {
                Plugin.Warn("voice-share", "Voice share handling failed: " + e.Message);
            }
        }

        private static void OnClipMsg(ulong sender, FastBufferReader r)
        {
            try
            {
                NetworkManager m = NetworkManager.Singleton;
                // Only clients take this message; the host gets its answers through OnClip
                // directly.
                if (m == null || m.IsServer) return;
                if (sender != NetworkManager.ServerClientId) return;
                r.ReadValueSafe(out int id);
                r.ReadValueSafe(out int n);
                byte[] bytes = null;
                // A length of -1 or 0 leaves bytes null.
                if (n > 0 && n <= MaxBytes)
                {
                    bytes = new byte[n];
                    r.ReadBytesSafe(ref bytes, n);
                }
                OnClip(id, bytes, n == NotAllowed);
            }
            catch (Exception e)
            {
                Plugin.Warn("voice-clip", "Voice clip handling failed: " + e.Message);
            }
        }

        private static void OnClip(int reqId, byte[] bytes, bool refused)
        {
            // Answers that don't match the one outstanding request, such as one arriving after a
            // timeout, are ignored.
            if (reqId != _pendingReq) return;
            // Copied now, because the worker runs later and the field may change by then.
            int speaker = _pendingSpeaker;
            _pendingReq = -1;
            if (refused) { Plugin.Debug("Voice: no clip for player " + speaker + ": teammate hasn't allowed voice sharing"); return; }
            if (bytes == null || bytes.Length == 0) { Plugin.Debug("Voice: no clip available"); return; }

            // Decoding runs on a pool thread; AudioClips are made only in Tick on the main thread.
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                float[] samples = null;
                try { samples = OpusDecode.DecodeTrimmed(bytes, 2.5f); }
                catch { samples = null; }
                lock (Lock)
                {
                    Decoded.Add(new KeyValuePair<int, float[]>(speaker, samples));
                }
            });
        }

        // ---- Decoded clips arrive from the worker thread ----------------

        private static readonly object Lock = new object();
        private static readonly List<KeyValuePair<int, float[]>> Decoded = new List<KeyValuePair<int, float[]>>();

        public static void Tick()
        {
            float now = Time.time;
            // Gives up on a request unanswered after Timeout seconds.
            if (_pendingReq >= 0 && now > _pendingUntil)
            {
                Plugin.Debug("Voice: request timed out (host may not have Isolation); no name calls today");
                _pendingReq = -1;
                // Stop asking a host that doesn't answer: no retries until night.
                // (A refusal is different and comes back at once.)
                _gaveUpToday = true;
            }
            // Walks backwards so RemoveAt doesn't skip the next relay.
            for (int i = Relays.Count - 1; i >= 0; i--)
            {
                if (now <= Relays[i].Until) continue;
                Relay dead = Relays[i];
                Relays.RemoveAt(i);
                Plugin.Debug("Voice: player " + dead.Speaker + "'s PC didn't answer (no Isolation 1.0.2 there?); no clip");
                // The requester still gets "no clip"; a failure sending it is ignored.
                try { Deliver(dead.Requester, dead.ReqId, null); } catch { }
            }

            // Takes a copy under the lock and builds clips outside it, so the workers aren't held
            // up.
            KeyValuePair<int, float[]>[] batch = null;
            lock (Lock)
            {
                if (Decoded.Count > 0)
                {
                    batch = Decoded.ToArray();
                    Decoded.Clear();
                }
            }
            if (batch == null) return;
            foreach (KeyValuePair<int, float[]> kv in batch)
            {
                // Null or empty results from failed decodes make no clip.
                if (kv.Value == null || kv.Value.Length == 0) continue;
                // Mono, 48 kHz, not streamed; the length is the sample count.
                AudioClip clip = AudioClip.Create("IsolationVoice", kv.Value.Length, 1, OpusDecode.Rate, false);
                clip.SetData(kv.Value, 0);
                AudioClip old;
                // A newer clip for the same speaker replaces and destroys the old one.
                if (Clips.TryGetValue(kv.Key, out old) && old != null) UnityEngine.Object.Destroy(old);
                Clips[kv.Key] = clip;
                Plugin.Debug("Voice: name-call clip ready for player " + kv.Key + " (" + clip.length.ToString("0.00") + " s)");
            }
        }
    }
}
