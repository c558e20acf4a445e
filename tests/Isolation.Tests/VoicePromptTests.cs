/*
 * Drives the voice-sharing prompt through scripted runs and checks three things. It checks whether
 * the prompt is open (VoicePromptOpen on each api line) and the VoiceSharing text quoted on each
 * api line. It also checks where the answer is kept: ShareMyVoiceAnswer in the config, plus a
 * ShareRecord in a separate answer file. Tests cover when the prompt may open, answering by button
 * or Escape, reopening from the pause menu, migrating the old ShareMyVoice key, asking again when
 * the prompt text version rises, and waiting while Mimic+'s own card is up.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Isolation.Tests
{
    /// <summary>The voice-sharing prompt in orbit, its answers and where they are kept.</summary>
    public class VoicePromptTests
    {
        /// <summary>
        /// The prompt needs another player and the ship in orbit, so this round puts bob 3 m away
        /// as host and never lands.
        /// </summary>
        private const string Orbit = "round\nload\nplayer me 0 0 0 local\nplayer bob 3 0 0\nhost bob\n";

        private static string Cfg(string dir) => File.ReadAllText(Path.Combine(dir, "talvotor.isolation.cfg"));
        private static string AnswerFile(string dir) => Path.Combine(dir, "talvotor.isolation.voiceshare.txt");
        private static List<bool> Open(List<string> lines) => HostRun.ApiLines(lines).Select(a => a["VoicePromptOpen"] == "True").ToList();
        /// <summary>
        /// VoiceSharing is read from just after its opening quote, the 14 characters of
        /// VoiceSharing=" , to the end of the line with the closing quote trimmed. This relies on
        /// it being the last field on the api line.
        /// </summary>
        private static List<string> Sharing(List<string> lines) => lines.Select(HostRun.Text).Where(t => t.StartsWith("api ApiVersion="))
            .Select(t => t.Substring(t.IndexOf("VoiceSharing=\"") + 14).TrimEnd('"')).ToList();

        [Fact]
        public void PromptOpensAfterSettleAndAllowIsKeptInConfigAndAnswerFile()
        {
            string dir = HostRun.NewConfigDir();
            // The prompt is still closed at 3.5 s and open at 4.5 s, so it waits for the session
            // to settle before asking.
            var lines = HostRun.Run(Orbit + "run 3.5\napi\nrun 1\napi\npress Allow\napi\n", dir);
            Assert.Equal(new[] { false, true, false }, Open(lines));
            Assert.Equal(new[] { "no answer yet (not shared)", "no answer yet (not shared)", "shared" }, Sharing(lines));
            Assert.Contains("\nShareMyVoiceAnswer = Yes", Cfg(dir));
            var record = ShareRecord.Parse(File.ReadAllText(AnswerFile(dir)));
            Assert.Equal(ShareAnswer.Yes, record.Answer);
            Assert.Equal(ShareRules.BaseTextVersion, record.TextVersion);
        }

        [Fact]
        public void PromptWaitsForOthersAndOrbit()
        {
            // Alone in orbit, then with bob but landed: never asked; back in orbit with bob it asks.
            var lines = HostRun.Run("round\nload\nplayer me 0 0 0 local\nplayer bob 3 0 0 dead\nhost me\nrun 6\napi\n"
                + "set bob isPlayerControlled true\nset bob isPlayerDead false\nland\nrun 6\napi\norbit\nrun 5\napi\n");
            Assert.Equal(new[] { false, false, true }, Open(lines));
        }

        [Fact]
        public void EscapeAndDontShareAnswerNoAndThePauseButtonAsksAgain()
        {
            string dir = HostRun.NewConfigDir();
            // Escape closes the prompt as a No. The pause-menu button, labelled with the current
            // answer, reopens it. Allow and then "Don't share my voice" change the answer each
            // time, and the last answer is what gets stored.
            var lines = HostRun.Run(Orbit + "run 5\nkey Escape\napi\npause open\npress Isolation voice: not shared\napi\n"
                + "press Allow\napi\npause open\npress Isolation voice: shared\npress Don't share my voice\napi\n", dir);
            Assert.Equal(new[] { false, true, false, false }, Open(lines));
            Assert.Equal(new[] { "not shared", "not shared", "shared", "not shared" }, Sharing(lines));
            Assert.Contains("\nShareMyVoiceAnswer = No", Cfg(dir));
            Assert.Equal(ShareAnswer.No, ShareRecord.Parse(File.ReadAllText(AnswerFile(dir))).Answer);
        }

        [Fact]
        public void PauseButtonOnlyWithThePauseMenuOpen()
        {
            // The button exists only while the pause menu is open. Pressing it opens the prompt
            // even on the ground.
            var lines = HostRun.Run(Orbit + "land\nrun 1\npress Isolation voice\npause open\npress Isolation voice\napi\n");
            Assert.Contains(lines, l => HostRun.Text(l) == "no button \"Isolation voice\"");
            Assert.Contains(lines, l => HostRun.Text(l) == "pressed \"Isolation voice\"");
            Assert.Equal(new[] { true }, Open(lines));
        }

        [Fact]
        public void OldShareMyVoiceFalseBecomesNoAndTrueStillAsks()
        {
            string dir = HostRun.NewConfigDir();
            // An old false is moved to ShareMyVoiceAnswer = No and its key removed, so no prompt
            // opens. An old true is not trusted as consent, so the prompt asks.
            var no = HostRun.Run("config Voice ShareMyVoice false\n" + Orbit + "run 5\napi\n", dir);
            Assert.Contains(no, l => l.Contains("the old ShareMyVoice = false was moved to ShareMyVoiceAnswer = No"));
            Assert.Equal(new[] { false }, Open(no));
            Assert.DoesNotContain("ShareMyVoice =", Cfg(dir));
            Assert.Contains("\nShareMyVoiceAnswer = No", Cfg(dir));

            var ask = HostRun.Run("config Voice ShareMyVoice true\n" + Orbit + "run 5\napi\n");
            Assert.Contains(ask, l => l.Contains("the old ShareMyVoice = true is not taken as a yes"));
            Assert.Equal(new[] { true }, Open(ask));
        }

        [Fact]
        public void AnExistingAnswerWinsOverTheOldSetting()
        {
            // With ShareMyVoiceAnswer already set, the old key is not used.
            var lines = HostRun.Run("config Voice ShareMyVoice false\nconfig Voice ShareMyVoiceAnswer Yes\n" + Orbit + "run 5\napi\n");
            Assert.Equal(new[] { "shared" }, Sharing(lines));
        }

        [Fact]
        public void ChangedPromptTextAsksAgain()
        {
            // Answered Yes to the text without the Mimic+ part; with Mimic+ installed the text is newer.
            string dir = HostRun.NewConfigDir();
            Directory.CreateDirectory(dir);
            // The stored Yes was given to an older text version. Installing Mimic+ raises the text
            // to MimicClipTextVersion, so the prompt reopens, and answering again stores the newer
            // version.
            File.WriteAllText(AnswerFile(dir), new ShareRecord { Answer = ShareAnswer.Yes, TextVersion = 1, AnsweredUtc = System.DateTime.UtcNow }.Serialize());
            var lines = HostRun.Run("config Voice ShareMyVoiceAnswer Yes\nmod MimicPlus\n" + Orbit + "run 5\napi\npress Allow\n", dir);
            Assert.Contains(lines, l => l.Contains("the voice-sharing prompt has changed since you answered (shared)"));
            Assert.Equal(new[] { true }, Open(lines));
            Assert.Equal(ShareRules.MimicClipTextVersion, ShareRecord.Parse(File.ReadAllText(AnswerFile(dir))).TextVersion);
        }

        [Fact]
        public void MimicCardHoldsThePromptBack()
        {
            // While Mimic+'s card is up the prompt stays closed. It is still closed 1.5 s after
            // answering Mimic+'s question and opens 1 s later. The gui dump then shows the prompt
            // quoting that "don't record" answer.
            var lines = HostRun.Run("mod MimicPlus\n" + Orbit + "mimic card\nrun 10\napi\nmimic consent me no\nrun 1.5\napi\nrun 1\napi\ngui\n");
            Assert.Equal(new[] { false, false, true }, Open(lines));
            // The prompt names Mimic+'s separate question and repeats its "don't record".
            Assert.Contains(lines, l => l.Contains("You told Mimic+ \"don't record\""));
        }
    }
}
