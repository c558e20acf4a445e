/*
 * Unit tests for the pure pieces behind effect pacing and configuration. They cover PacingMath's
 * gap, roll chance and weighted pick, Scheduler's roll cadence, Grace's waits, and EffectBook's
 * per-day records. They also cover CfgMigration.OrphanValue reading stray config lines and
 * QuietTypes finding types by name. Each test builds its object fresh and feeds it explicit times
 * or random values, so the expected results are exact.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Xunit;

namespace Isolation.Tests
{
    public class PacingTests
    {
        /// <summary>
        /// Between levels 25 and 100 the gap falls linearly from the start value to the end value.
        /// At 62.5, halfway, it is (90 + 35) / 2 = 62.5. Levels below 25 or above 100 are clamped
        /// to the ends.
        /// </summary>
        [Theory]
        [InlineData(0f, 90f)]
        [InlineData(25f, 90f)]
        [InlineData(62.5f, 62.5f)]
        [InlineData(100f, 35f)]
        [InlineData(150f, 35f)]
        public void BaseGapRunsFromStartAt25ToEndAt100(float level, float gap) => Assert.Equal(gap, PacingMath.BaseGap(level, 90f, 35f), 3);

        [Fact]
        public void GapIsScaledByIntensityAndJittered()
        {
            // At level 100 the base gap is the end value 60. The jitter value maps 0..1 to a
            // factor of 0.7..1.3, giving 42 to 78, and intensity divides the result, so 60 / 2 =
            // 30 at the middle. Intensity 0 gives 1200 rather than an infinite gap.
            Assert.Equal(30f, PacingMath.Gap(100f, 90f, 60f, 2f, 0.5), 3);
            Assert.Equal(42f, PacingMath.Gap(100f, 90f, 60f, 1f, 0.0), 3);
            Assert.Equal(78f, PacingMath.Gap(100f, 90f, 60f, 1f, 1.0), 3);
            Assert.Equal(1200f, PacingMath.Gap(100f, 90f, 60f, 0f, 0.5), 3);
        }

        /// <summary>
        /// The chance is 0.15 per unit of intensity, clamped to 0..1: intensity 3 gives 0.45, and
        /// both 10 and -1 hit the bounds.
        /// </summary>
        [Theory]
        [InlineData(1f, 0.15f)]
        [InlineData(3f, 0.45f)]
        [InlineData(10f, 1f)]
        [InlineData(-1f, 0f)]
        public void RollChance(float intensity, float p) => Assert.Equal(p, PacingMath.RollChance(intensity), 4);

        [Fact]
        public void PickWeightedSkipsNonPositiveWeights()
        {
            Assert.Equal(-1, PacingMath.PickWeighted(new float[0], 0.5));
            Assert.Equal(-1, PacingMath.PickWeighted(new[] { 0f, -2f }, 0.5));
            // Only the positive weights count, giving a total of 4. A value of 0.24 scales to
            // 0.96, which falls in index 0's share of 1. A value of 0.25 scales to exactly 1,
            // which moves to index 3. A value of 1.0 still lands on index 3 rather than running
            // past the end.
            var w = new[] { 1f, 0f, -5f, 3f };
            Assert.Equal(0, PacingMath.PickWeighted(w, 0.0));
            Assert.Equal(0, PacingMath.PickWeighted(w, 0.24));
            Assert.Equal(3, PacingMath.PickWeighted(w, 0.25));
            Assert.Equal(3, PacingMath.PickWeighted(w, 1.0));
        }

        [Fact]
        public void SchedulerRollsEveryTwoSecondsAfterTheGap()
        {
            // The first roll is due at once, and later rolls follow every 2 s. An ended effect
            // pushes the next roll to its end time plus the gap, here 3 + 30 = 33.
            var s = new Scheduler();
            Assert.True(s.RollDue(0f));
            Assert.False(s.RollDue(1.9f));
            Assert.True(s.RollDue(2.5f));
            s.OnEffectEnded(3f, 30f);
            Assert.False(s.RollDue(32.9f));
            Assert.True(s.RollDue(33f));
            s.OnEffectEnded(40f, 100f);
            // Reset drops the 100 s gap set at 40, so a roll is due again at 41.
            s.Reset();
            Assert.True(s.RollDue(41f));
        }

        [Fact]
        public void GraceWaitsAfterLandingEnteringAndRegrouping()
        {
            // A fresh Grace has passed. Reset(100) waits 90 s, entering waits 60 s from EnteredAt,
            // and a regroup waits 20 s from RegroupAt. Passed holds only once every wait is over,
            // so the latest one decides: 190, then 230, then 245.
            var g = new Grace();
            Assert.True(g.Passed(0f));
            g.Reset(100f);
            Assert.False(g.Passed(189.9f));
            Assert.True(g.Passed(190f));
            g.EnteredAt = 170f;
            Assert.False(g.Passed(229f));
            Assert.True(g.Passed(230f));
            g.RegroupAt = 225f;
            Assert.False(g.Passed(244f));
            Assert.True(g.Passed(245f));
            g.Reset(300f);
            Assert.True(g.Passed(390f));
        }

        [Fact]
        public void EffectBookKeepsCooldownsCountsAndBrokenMarksForTheDay()
        {
            // The cooldown runs from the latest Fired time, 20 + 150 = 170. Ids are
            // case-sensitive. AutoToday counts only fires whose flag was true. ResetDay clears
            // broken marks, counts and cooldowns alike.
            var b = new EffectBook();
            Assert.True(b.CooldownPassed("Door", 0f, 150f));
            b.Fired("Door", 10f, true);
            b.Fired("Door", 20f, false);
            Assert.False(b.CooldownPassed("Door", 169f, 150f));
            Assert.True(b.CooldownPassed("Door", 170f, 150f));
            Assert.Equal(2, b.CountToday("Door"));
            Assert.Equal(0, b.CountToday("door"));
            Assert.Equal(1, b.AutoToday);
            b.MarkBroken("Door");
            Assert.True(b.IsBroken("Door"));
            b.ResetDay();
            Assert.False(b.IsBroken("Door"));
            Assert.Equal(0, b.CountToday("Door"));
            Assert.Equal(0, b.AutoToday);
            Assert.True(b.CooldownPassed("Door", 21f, 150f));
        }
    }

    public class ConfigRulesTests
    {
        [Fact]
        public void OrphanValueReadsAndRemovesLinesNoBindClaimed()
        {
            // OrphanValue returns the raw text of a line that no Bind has claimed. An empty value
            // reads as "", while a missing key or a key in another section reads as null. Passing
            // true removes the line, so a second read is null and Save leaves it out. Once Bind
            // claims a key, that key is no longer an orphan.
            string dir = HostRun.NewConfigDir();
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "t.cfg");
            File.WriteAllText(path, "[Voice]\nShareMyVoice = true\nEmpty =\n\n[Other]\nKept = 3\n");
            var c = new ConfigFile(path, false);
            Assert.Equal("true", CfgMigration.OrphanValue(c, "Voice", "ShareMyVoice", false));
            Assert.Equal("", CfgMigration.OrphanValue(c, "Voice", "Empty", false));
            Assert.Null(CfgMigration.OrphanValue(c, "Voice", "Missing", false));
            Assert.Null(CfgMigration.OrphanValue(c, "Other", "ShareMyVoice", false));
            Assert.Equal("true", CfgMigration.OrphanValue(c, "Voice", "ShareMyVoice", true));
            Assert.Null(CfgMigration.OrphanValue(c, "Voice", "ShareMyVoice", false));
            Assert.Equal(3, c.Bind("Other", "Kept", 1, "").Value);
            Assert.Null(CfgMigration.OrphanValue(c, "Other", "Kept", false));
            c.Save();
            string saved = File.ReadAllText(path);
            Assert.DoesNotContain("ShareMyVoice", saved);
            Assert.Contains("Kept = 3", saved);
        }
    }

    public class QuietTypesTests
    {
        [Fact]
        public void FindsTypesOfLoadedAssembliesAndRetriesAMissAfterALoad()
        {
            // Find resolves a full type name across the loaded assemblies and returns null for an
            // empty or unknown name. A miss is not cached for good: after the test assembly is
            // loaded from the output folder, the same name resolves to that assembly's Type
            // object.
            Assert.Equal(typeof(Api), QuietTypes.Find("Isolation.Api"));
            Assert.Null(QuietTypes.Find(""));
            Assert.Null(QuietTypes.Find("Isolation.NoSuchType"));
            const string name = "DefinitelyNotCheats.FxRunner";
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "DefinitelyNotCheats");
            Assert.Null(QuietTypes.Find(name));
            var asm = System.Reflection.Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "DefinitelyNotCheats.dll"));
            Assert.Same(asm.GetType(name), QuietTypes.Find(name));
        }
    }
}
