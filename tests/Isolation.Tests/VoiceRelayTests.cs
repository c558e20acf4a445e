/*
 * Runs the host's voice relay against fake network managers for the host (client 0), bob's PC
 * (client 1) and another PC (client 2), counting exact log lines caught by a BepInEx listener. The
 * first request is answered only by the wrong PC, so it must expire and log its expiry and missing
 * clip once across two ticks. The second is answered by bob's PC, which logs no clip at once and
 * leaves nothing to expire.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Isolation.Tests
{
    /// <summary>The host's relay bookkeeping: only the speaker's PC answers a relay, and a silent one expires once.</summary>
    public class VoiceRelayTests : ILogListener
    {
        private const string ShareMsg = "talvotor.isolation.voiceshare";
        private readonly List<string> _log = new List<string>();

        /// <summary>
        /// Keeps the text of every BepInEx log event while this test is registered as a listener.
        /// </summary>
        void ILogListener.LogEvent(object sender, LogEventArgs e) => _log.Add(e.Data.ToString());

        /// <summary>
        /// Sends an answer for each relay id 1 through 5 to the server, so whatever id the current
        /// request got is covered.
        /// </summary>
        private static void Answer(NetworkManager from)
        {
            // Relay ids count from 1 in this process: the answer covers the first few.
            for (int id = 1; id <= 5; id++)
                using (var w = new FastBufferWriter(16, Unity.Collections.Allocator.Temp))
                {
                    // Each answer is the id, a byte 1 and an int 0, nine bytes within the 16-byte
                    // buffer.
                    w.WriteValueSafe(id);
                    w.WriteValueSafe((byte)1);
                    w.WriteValueSafe(0);
                    from.CustomMessagingManager.SendNamedMessage(ShareMsg, NetworkManager.ServerClientId, w, NetworkDelivery.Reliable);
                }
        }

        /// <summary>
        /// Whole-line matches only, so a line with extra text is not counted.
        /// </summary>
        private int Count(string line) => _log.Count(l => l == line);

        [Fact]
        public void OnlyTheSpeakersPcAnswersARelayAndASilentOneExpiresOnce()
        {
            VoiceAudioTests.InstallOggReader();
            string dir = HostRun.NewConfigDir();
            Directory.CreateDirectory(dir);
            Cfg.Bind(new ConfigFile(Path.Combine(dir, "relay.cfg"), false));
            Cfg.LogEffects.Value = true;
            Plugin.Log = new ManualLogSource("Isolation");
            Logger.Listeners.Add(this);
            var round = new GameObject("round").AddComponent<StartOfRound>();
            var me = new GameObject("me").AddComponent<PlayerControllerB>();
            var bob = new GameObject("bob").AddComponent<PlayerControllerB>();
            me.isPlayerControlled = bob.isPlayerControlled = true;
            // Bob is owned by client 1, so only bobsPc's answer settles his relay.
            bob.actualClientId = 1;
            round.allPlayerScripts = new[] { me, bob };
            round.localPlayerController = me;
            NetworkManager host = NetworkManager.Start(0, null);
            NetworkManager bobsPc = NetworkManager.Start(1, null);
            NetworkManager other = NetworkManager.Start(2, null);
            // Client 0 receives the answers and is made the local side that runs Voice.
            NetworkManager.SetLocal(host);
            try
            {
                // Clears the day's relay state and registers the message handler before the first
                // request.
                Voice.ResetDay();
                Voice.EnsureRegistered();
                Voice.Request(me, bob);
                // Client 2 is not the speaker's PC, so its answer is ignored and nothing is logged
                // yet.
                Answer(other);
                Assert.Equal(0, Count("Voice: no clip available"));
                Time.Advance(8.5f);
                Voice.Tick();
                // The second Tick proves the expiry is logged only once.
                Voice.Tick();
                Assert.Equal(1, Count("Voice: player 1's PC didn't answer (no Isolation 1.0.2 there?); no clip"));
                Assert.Equal(1, Count("Voice: no clip available"));

                // The day's second ask: bob's PC answers (no file) and the requester hears at once.
                Voice.Request(me, bob);
                // Now from client 1: the relay resolves at once, taking the no-clip count from 1
                // to 2 before time passes.
                Answer(bobsPc);
                Assert.Equal(2, Count("Voice: no clip available"));
                Time.Advance(8.5f);
                Voice.Tick();
                // The answered relay is gone, so the expiry count stays at 1.
                Assert.Equal(1, Count("Voice: player 1's PC didn't answer (no Isolation 1.0.2 there?); no clip"));
            }
            finally
            {
                // Clears the static state set above so later tests start without a local manager,
                // listener or round.
                NetworkManager.SetLocal(null);
                Logger.Listeners.Remove(this);
                Object.Destroy(round.gameObject);
                StartOfRound.Instance = null;
            }
        }
    }
}
