/*
 * Scripted runs of the name-call voice feature. Each Day builds the same round with a chosen host,
 * recordings and mods, brings me to tier 2, lets the clip exchange run and returns the output
 * text. Tests then count the request and refusal log lines and read the clip length from the
 * "ready" log. This shows which recording source wins, how long lines are trimmed or dropped, and
 * how a refusal, a host without the mod or a silent speaker PC ends the request.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Isolation.Tests
{
    /// <summary>
    /// Name-call clips fetched over the network messages. me (player 0,
    /// local) is alone inside at tier 2 after being with bob (player 1), so bob is the one copied.
    /// </summary>
    public class VoiceClipTests
    {
        private static List<string> Day(string host, string recordings, string before = "", string answer = "Yes", string after = "")
        {
            // bob stands 3 m away for 2 s, so he is the teammate last with me, then moves to 80 m.
            // api add 60 lifts the level into tier 2, which starts the clip request, and wait lets
            // the exchange finish before the after commands. The floor, wall and node give the
            // name call a place to play: the sound is expected at the node, 1.6 m up.
            return HostRun.Run("config Debug LogEffects true\nconfig Voice ShareMyVoiceAnswer " + answer + "\nmod Concentus.Oggfile\n" + before
                + "round\nload\nplayer me 0 0 0 local inside\nplayer bob 3 0 0 inside\nplayer carol 60 0 0\n" + host + "\n" + recordings
                + "floor -40 -40 40 20 0\nwall south 0 1 -6 8 4 0.5\nnode 0 0 -28\n"
                + "land\nrun 2\nmove bob 80 0 0\nrun 1\napi add 60\nrun 0.3\nwait\nrun 0.5\n" + after)
                .Select(HostRun.Text).ToList();
        }

        /// <summary>
        /// A short spoken Mirage recording of bob, used where a clip well under 2.5 s is wanted.
        /// </summary>
        private const string Speech = "mirage bob say me where are you\n";

        private static int Asks(List<string> lines) => lines.Count(l => l == "Debug Isolation: Voice: asking for a name-call clip of player 1");

        /// <summary>Seconds of the clip made ready for bob, or -1.</summary>
        private static float Ready(List<string> lines)
        {
            // The length is the first word after "(". It is parsed with the invariant culture, so
            // the decimal point reads the same on every machine's locale.
            string l = lines.FirstOrDefault(t => t.StartsWith("Debug Isolation: Voice: name-call clip ready for player 1 ("));
            return l == null ? -1f : float.Parse(l.Substring(l.IndexOf('(') + 1).Split(' ')[0], CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ClientGetsTeammatesMirageClipThroughTheHostAndNameCallPlaysIt()
        {
            // Mirage is installed: bob's PC finds its recordings where Mirage says they are.
            var lines = Day("host carol", Speech + "mirage bob tone 5\n", "mod Mirage\n", after: "api trigger NameCall\n");
            // One exchange is enough: the clip arrives, so the request is never repeated.
            Assert.Equal(1, Asks(lines));
            // The short spoken line is preferred over the 5 s one, which would have been cut to 2.5 s.
            float s = Ready(lines);
            Assert.InRange(s, 0.6f, 2.4f);
            Assert.Contains(lines, l => l.StartsWith("sound IsolationVoice at (0, 1.6, -28)"));
            Assert.Equal(new[] { "" }, HostRun.Triggers(lines));
        }

        [Fact]
        public void MirageLinesOverTwoAndAHalfSecondsAreTrimmedAndOverEightUnused()
        {
            // A 5 s recording is cut to exactly 2.5 s, while a 9 s one is over the 8 s limit and
            // leaves no clip at all.
            Assert.Equal(2.5f, Ready(Day("host carol", "mirage bob tone 5\n")));
            var none = Day("host carol", "mirage bob tone 9\n");
            Assert.Equal(-1f, Ready(none));
            Assert.Contains("Debug Isolation: Voice: no clip available", none);
        }

        [Fact]
        public void HostAsksForAClipItself()
        {
            Assert.InRange(Ready(Day("host me", Speech)), 0.6f, 2.4f);
        }

        [Fact]
        public void SpeakerIsTheHost()
        {
            Assert.InRange(Ready(Day("host bob", Speech)), 0.6f, 2.4f);
        }

        [Fact]
        public void SpeakerWhoRefusedIsAnsweredAtOnceTwiceADay()
        {
            // A refusal comes back at once. After 30 s more the request is made a second time, and
            // it too is refused, so no clip is ever ready.
            var lines = Day("host carol", Speech, answer: "No", after: "run 30\n");
            Assert.Equal(2, lines.Count(l => l == "Debug Isolation: Voice: no clip for player 1: teammate hasn't allowed voice sharing"));
            Assert.Equal(2, Asks(lines));
            Assert.Equal(-1f, Ready(lines));
        }

        [Fact]
        public void HostWithoutIsolationTimesOutAndNoMoreIsAskedThatDay()
        {
            // "nomod carol" leaves the host without the mod. The single request times out, and
            // name calls stop for the day, so 30 s later nothing more is asked.
            var lines = Day("host carol nomod carol", Speech, after: "run 30\n");
            Assert.Equal(1, Asks(lines));
            Assert.Contains("Debug Isolation: Voice: request timed out (host may not have Isolation); no name calls today", lines);
        }

        [Fact]
        public void SilentSpeakerPcGetsTheRequesterAnEmptyAnswerBeforeItsTimeout()
        {
            // Here the host is me and bob's PC lacks the mod, so the requester gets an empty
            // answer rather than waiting for the timeout. The request is still asked twice.
            var lines = Day("host me nomod bob", Speech, after: "run 30\n");
            Assert.Equal(2, lines.Count(l => l == "Debug Isolation: Voice: player 1's PC didn't answer (no Isolation 1.0.2 there?); no clip"));
            Assert.Equal(2, lines.Count(l => l == "Debug Isolation: Voice: no clip available"));
            Assert.DoesNotContain(lines, l => l.Contains("request timed out"));
            Assert.Equal(2, Asks(lines));
        }

        /// <summary>
        /// The Mirage line would be 2.5 s once cut, while the Mimic+ line is short, so the Mimic+
        /// clip is the one made ready. With the Mimic+ radio on, the NameCall trigger is held and
        /// answered "Mimic+ radio".
        /// </summary>
        [Fact]
        public void MimicClipIsPreferredAtLevelTwoAndItsRadioHoldsEffects()
        {
            // bob's Mirage line is 5 s (2.5 s once cut); his Mimic+ line is the short one.
            var lines = Day("host carol", "mirage bob tone 5\nmimic consent bob record\nmimic line bob me me over here\n", "mod MimicPlus\n",
                after: "mimic radio on\nrun 0.5\napi trigger NameCall\n");
            Assert.Contains("Debug Isolation: Voice: Mimic+ name clip for player 1", lines);
            Assert.InRange(Ready(lines), 0.6f, 2.4f);
            Assert.Equal(new[] { "Mimic+ radio" }, HostRun.Triggers(lines));
        }

        [Fact]
        public void ClonedMimicLineOnlyWithConsentToCloning()
        {
            const string line = "mimic line bob me cloned me over here\n";
            // Consent to "record" does not cover a cloned line, so the trimmed 2.5 s Mirage clip
            // is used. Consent to "clone" lets the short cloned line win.
            var record = Day("host carol", "mirage bob tone 5\nmimic consent bob record\n" + line, "mod MimicPlus\n");
            Assert.Equal(2.5f, Ready(record));
            var clone = Day("host carol", "mirage bob tone 5\nmimic consent bob clone\n" + line, "mod MimicPlus\n");
            Assert.InRange(Ready(clone), 0.6f, 2.4f);
        }
    }
}
