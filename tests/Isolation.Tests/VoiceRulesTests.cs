/*
 * Checks the pure rules behind voice sharing without game objects. ShareState merges the config
 * answer, the saved record and the consent text version into an effective answer and wire level,
 * returning a change that says whether to write the config and the record, with what values, and
 * what to log. ShareRecord round-trips the record as key=value text, ShareRules reads consent rows
 * and migrates the old boolean setting, and PromptGate decides from repeated timed calls when the
 * sharing prompt may open.
 */
using System;
using System.Linq;
using Xunit;

namespace Isolation.Tests
{
    /// <summary>The rules under voice sharing: the answer's state and record, Mimic+'s consent rows, the prompt's gate.</summary>
    public class VoiceRulesTests
    {
        /// <summary>
        /// Fixed UTC instant used as the current time, so record timestamps compare exactly.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 12, 14, 22, 30, 5, DateTimeKind.Utc);
        private static ShareRecord Rec(ShareAnswer a, int v) => new ShareRecord { Answer = a, TextVersion = v, AnsweredUtc = Now };

        // ---- ShareState

        [Fact]
        public void ConfigAnswerWithoutRecordIsStampedAtTheCurrentText()
        {
            var s = new ShareState();
            // Config says Yes and nothing is saved, so a record is written for text version 2 and
            // the config left alone.
            var c = s.Resolve(ShareAnswer.Yes, null, 2, Now);
            Assert.True(c.WriteRecord);
            Assert.False(c.WriteConfig);
            Assert.Equal(2, c.Record.TextVersion);
            Assert.EndsWith("(from the config file).", c.Log);
            Assert.Equal(ShareAnswer.Yes, s.Effective);
            Assert.Equal(ShareRules.LevelMirageAndMimic, s.WireLevel);
        }

        [Fact]
        public void AnswerToOlderTextIsAskedAgainAndAskDropsALeftoverRecord()
        {
            var s = new ShareState();
            // Config and record agree on No, but for text 1 while the text is now 2, so the config
            // returns to Ask and the record is cleared.
            var c = s.Resolve(ShareAnswer.No, Rec(ShareAnswer.No, 1), 2, Now);
            Assert.True(c.WriteConfig && c.WriteRecord);
            Assert.Equal(ShareAnswer.Ask, c.ConfigValue);
            Assert.Null(c.Record);
            Assert.Contains("has changed since you answered (not shared)", c.Log);
            Assert.True(s.NeedPrompt);

            // With the config at Ask, a leftover record is deleted silently, even one for the
            // current text.
            var ask = new ShareState().Resolve(ShareAnswer.Ask, Rec(ShareAnswer.Yes, 1), 1, Now);
            Assert.True(ask.WriteRecord && !ask.WriteConfig && ask.Record == null && ask.Log == null);
        }

        [Fact]
        public void RecordForNewerTextCountsAndAMismatchedRecordYieldsToTheConfig()
        {
            var s = new ShareState();
            // A record for a newer text than reported still counts, so nothing is written.
            Assert.False(s.Resolve(ShareAnswer.Yes, Rec(ShareAnswer.Yes, 2), 1, Now).Any);
            Assert.Equal(ShareAnswer.Yes, s.Effective);
            Assert.Equal(ShareRules.LevelMirageAndMimic, s.WireLevel);

            var m = new ShareState();
            // When config and record disagree the config wins: the record is rewritten to No and
            // nothing is shared.
            var c = m.Resolve(ShareAnswer.No, Rec(ShareAnswer.Yes, 1), 1, Now);
            Assert.Equal(ShareAnswer.No, c.Record.Answer);
            Assert.Equal(ShareRules.LevelNone, m.WireLevel);
        }

        [Fact]
        public void TextChangeAfterResolvingAsksAgainOnce()
        {
            var s = new ShareState();
            Assert.False(s.SetTextVersion(2, Now).Any); // before Resolve only stored
            Assert.Equal(2, s.TextVersion);
            s.Resolve(ShareAnswer.Yes, Rec(ShareAnswer.Yes, 1), 1, Now);
            Assert.Equal(ShareRules.LevelMirage, s.WireLevel);
            // Raising the text after resolving turns Yes back to Ask and writes the config; the
            // same version again changes nothing.
            var c = s.SetTextVersion(2, Now);
            Assert.Equal(ShareAnswer.Ask, s.Effective);
            Assert.True(c.WriteConfig);
            Assert.False(s.SetTextVersion(2, Now).Any);
        }

        [Fact]
        public void ChoosingWritesBothAndConfigEditsEchoNothingBack()
        {
            var s = new ShareState();
            Assert.False(s.ConfigEdited(ShareAnswer.Yes, Now).Any); // before Resolve: remembered only
            s.Resolve(ShareAnswer.Ask, null, 1, Now);
            // Choosing in the prompt writes the answer to both stores and logs it.
            var yes = s.Choose(ShareAnswer.Yes, Now);
            Assert.True(yes.WriteConfig && yes.WriteRecord);
            Assert.Equal(ShareAnswer.Yes, yes.ConfigValue);
            Assert.NotNull(yes.Log);
            // The config edit echoing that write carries the same value and produces no change.
            Assert.False(s.ConfigEdited(ShareAnswer.Yes, Now).Any);

            // A user edit to No updates only the record, since the config already holds it.
            var no = s.ConfigEdited(ShareAnswer.No, Now);
            Assert.False(no.WriteConfig);
            Assert.Equal(ShareAnswer.No, no.Record.Answer);

            // Editing back to Ask clears the record, logs a reset and asks again.
            var reset = s.ConfigEdited(ShareAnswer.Ask, Now);
            Assert.False(reset.WriteConfig);
            Assert.True(reset.WriteRecord && reset.Record == null);
            Assert.StartsWith("Isolation: voice sharing reset", reset.Log);
            Assert.True(s.NeedPrompt);
        }

        // ---- ShareRecord

        [Fact]
        public void RecordRoundTripsAndParsesLeniently()
        {
            // Serialize then Parse keeps answer, version and answered time.
            var back = ShareRecord.Parse(Rec(ShareAnswer.No, 2).Serialize());
            Assert.Equal(ShareAnswer.No, back.Answer);
            Assert.Equal(2, back.TextVersion);
            Assert.Equal(Now, back.AnsweredUtc);

            // Comment and blank lines, spaces around keys and values, a lowercase value, a later
            // invalid answer line and an empty key are tolerated; with no time line AnsweredUtc
            // stays DateTime.MinValue.
            var lenient = ShareRecord.Parse("# note\n\n answer = yes \r\nanswer=maybe\n=x\ntextVersion=3\n");
            Assert.Equal(ShareAnswer.Yes, lenient.Answer);
            Assert.Equal(3, lenient.TextVersion);
            Assert.Equal(DateTime.MinValue, lenient.AnsweredUtc);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("answer=Ask\ntextVersion=1\n")]
        [InlineData("answer=Yes\n")]
        [InlineData("answer=Yes\ntextVersion=x\n")]
        [InlineData("answer=No\ntextVersion=0\n")]
        [InlineData("Answer=Yes\ntextVersion=1\n")]
        public void RecordWithoutAValidAnswerAndVersionIsNone(string text)
        {
            // Null for no text, an Ask answer, a missing, non-numeric or zero version, or a key in
            // other casing.
            Assert.Null(ShareRecord.Parse(text));
        }

        // ---- ShareRules

        [Theory]
        [InlineData("k", 2)]
        [InlineData("j", 1)]
        [InlineData("n", 0)]
        [InlineData("c", 0)]
        [InlineData("single", 0)]
        [InlineData("missing", 0)]
        [InlineData("", 0)]
        public void MimicLevelIsReadFromTheFirstRowWithTheKey(string key, int level)
        {
            // Rows are key|name|consent and the first row with the key decides, so k is 2 despite
            // its later row; the null row, the two-field row and consent text in other casing give
            // 0, as do unknown or empty keys and null rows.
            string[] rows =
            {
                null,
                "single|recording and voice cloning",
                "k|Kim|recording and voice cloning",
                "k|Kim|don't record",
                "j|Jo|recording only (no cloning)",
                "n|Ned|don't record",
                "c|Cy|Recording and voice cloning",
            };
            Assert.Equal(level, ShareRules.MimicLevelFor(rows, key));
            Assert.Equal(0, ShareRules.MimicLevelFor(null, key));
        }

        [Theory]
        [InlineData(" FALSE ", ShareAnswer.No)]
        [InlineData("true", ShareAnswer.Ask)]
        [InlineData("", ShareAnswer.Ask)]
        [InlineData(null, ShareAnswer.Ask)]
        public void OnlyAnOldFalseMigratesToNo(string old, ShareAnswer expected)
        {
            // Only false, trimmed and in any casing, becomes No; true, empty and null give Ask.
            Assert.Equal(expected, ShareRules.MigrateOldBool(old));
        }

        // ---- PromptGate

        /// <summary>Feeds the gate one call per 0.5 s from..to; returns the time it opened, or -1.</summary>
        private static float OpensAt(PromptGate g, float from, float to, Func<float, bool> eligible, bool present, Func<float, bool?> card)
        {
            // Want is always true here; the small tolerance keeps the final step at to from being
            // skipped.
            for (float t = from; t <= to + 1e-4f; t += 0.5f)
                if (g.Update(t, true, eligible(t), present, card(t))) return t;
            return -1f;
        }

        [Fact]
        public void GateSettlesThenOpensOnceUntilClosed()
        {
            var g = new PromptGate();
            // The first call starts the settle at 0 without opening.
            Assert.False(g.Update(0f, true, true, false, false));
            Assert.Equal(PromptGate.Phase.Waiting, g.State);
            // Opens at 4, four seconds after the settle began.
            Assert.Equal(4f, OpensAt(g, 0.5f, 10f, t => true, false, t => false));
            Assert.Equal(PromptGate.Phase.Open, g.State);
            // Once open it returns false; only Closed resets it to Idle, and the next open comes
            // four seconds after 20.
            Assert.False(g.Update(20f, true, true, false, false));
            g.Closed();
            Assert.Equal(PromptGate.Phase.Idle, g.State);
            Assert.Equal(24f, OpensAt(g, 20f, 30f, t => true, false, t => false));
        }

        [Fact]
        public void GateWaitsLongerWhenMimicsCardCannotBeRead()
        {
            // With the card present but unreadable the gate waits 8 seconds instead of 4.
            Assert.Equal(8f, OpensAt(new PromptGate(), 0f, 20f, t => true, true, t => null));
        }

        [Fact]
        public void GateWaitsForMimicsCardAndTwoSecondsAfterIt()
        {
            var g = new PromptGate();
            // The card is seen up to 5, so the gate opens two seconds after it, at 7, later than
            // the four-second settle.
            Assert.Equal(7f, OpensAt(g, 0f, 20f, t => true, true, t => t <= 5f));
            // A card seen while not eligible still counts.
            var idle = new PromptGate();
            // Never eligible through 10, so it never opens, though it sees the card at 10.
            Assert.Equal(-1f, OpensAt(idle, 0f, 10f, t => false, true, t => t == 10f));
            // Eligible from 10.5, it opens four seconds later; the card at 10 is already more than
            // two seconds past by then.
            Assert.Equal(14.5f, OpensAt(idle, 10.5f, 20f, t => true, true, t => false));
        }

        [Fact]
        public void LosingEligibilityOrWantStartsTheSettleAgain()
        {
            var g = new PromptGate();
            // Eligibility drops only at 3.5, so the settle restarts at 4 and the gate opens at 8.
            Assert.Equal(8f, OpensAt(g, 0f, 20f, t => t < 3.5f || t >= 4f, false, t => false));
            var w = new PromptGate();
            w.Update(0f, true, true, false, false);
            // Want going false returns the gate to Idle, and the next call with want true starts a
            // fresh settle instead of opening.
            w.Update(3f, false, true, false, false);
            Assert.Equal(PromptGate.Phase.Idle, w.State);
            Assert.False(w.Update(4f, true, true, false, false));
        }
    }
}
