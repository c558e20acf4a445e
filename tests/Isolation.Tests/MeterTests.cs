/*
 * Tests the isolation meter end to end through scripted runs and directly through MeterMath and
 * Meter. The scripted tests read the level from each api line in order and compare the differences
 * against per-minute rates. These cover building while alone (scaled by distance to the nearest
 * teammate), decaying in company or outside, draining on regroup, and zeroing at round end or
 * death. The unit tests pin the distance factor, the 25-point tier bands, and how Meter.Step
 * handles drain, clamping and the Frozen situation.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Isolation.Tests
{
    public class MeterTests
    {
        /// <summary>
        /// Levels come back in the order of the api commands in the script, so the list indexes
        /// below follow those commands one to one.
        /// </summary>
        private static List<float> Levels(IEnumerable<string> lines) => HostRun.ApiLines(lines).Select(HostRun.Level).ToList();

        [Fact]
        public void BuildsAloneDecaysInCompanyAndOutsideDrainsOnRegroupAndZeroesAtEndAndDeath()
        {
            // The readings are taken at these points: l[0] just after landing, l[1] after 60 s
            // alone with bob at 50 m, l[2] after 60 s with him at 200 m, and l[3] after 20 s with
            // him at 20 m. l[4] follows 20 s outside, l[5] comes 1.2 s after bob reaches 8 m, and
            // l[6] 3.5 s later. l[7] follows the round end, and l[8] follows death on the next
            // landing. l[4] comes out near 40, which is why the regroup log reads "40 -> 0".
            var lines = HostRun.Run(@"
config Debug LogEffects true
round
load
player me 0 0 0 inside local
player bob 50 0 0 inside
land
run 1
api
run 60
api
move bob 200 0 0
run 60
api
move bob 20 0 0
run 20
api
set me isInsideFactory false
run 20
api
set me isInsideFactory true
move bob 8 0 0
run 1.2
api
run 3.5
api
move bob 200 0 0
run 30
end
run 1
api
land
run 30
set me isPlayerDead true
run 1
api
");
            // Adding up the rates gives roughly 0.4, 25.4, 55.4, 50.4 and 40.4 for the first five
            // readings, so the level crosses 25 and 50 while alone, producing the two tier logs
            // below.
            List<float> l = Levels(lines);
            Assert.InRange(l[1] - l[0], 24.5f, 25.5f);   // 20/min x 1.25 at twice MinDistance
            Assert.InRange(l[2] - l[1], 29.5f, 30.5f);   // capped at DistanceBonusMax 1.5
            Assert.InRange(l[2] - l[3], 4.9f, 5.1f);     // 15/min in company
            Assert.InRange(l[3] - l[4], 9.9f, 10.1f);    // 30/min outside
            Assert.True(l[5] > 35f);                      // not yet held 1.5 s
            Assert.Equal(0f, l[6]);                       // drained within 3 s of the regroup
            Assert.Equal(0f, l[7]);                       // round over
            Assert.Equal(0f, l[8]);                       // dead
            var texts = lines.Select(HostRun.Text).ToList();
            Assert.Contains("Debug Isolation: Meter tier 1 (level 25, Alone)", texts);
            Assert.Contains("Debug Isolation: Meter tier 2 (level 50, Alone)", texts);
            Assert.Contains(texts, t => t.StartsWith("Debug Isolation: Regrouped: meter 40 -> 0"));
            Assert.Contains("Debug Isolation: Day ended (round over)", texts);
            Assert.Contains("Debug Isolation: Local player died: meter 0, nothing more today", texts);
        }

        [Fact]
        public void RegroupNeedsSightBeyondFiveMetresAndTierLogsNeedLogEffects()
        {
            // With bob at 80 m for 90 s, the level reaches about 45 (20/min at the 1.5 cap). At 8
            // m the wall at x 4.5 blocks sight, so only the company decay of 15/min applies, which
            // is 2.5 over 10 s. At 5 m the regroup drains the meter even without sight.
            var lines = HostRun.Run(@"
round
load
player me 0 0 0 inside local
player bob 80 0 0 inside
wall w 4.5 1 0 0.5 6 6
land
run 90
api
move bob 8 0 0
run 10
api
move bob 5 0 0
run 5
api
");
            List<float> l = Levels(lines);
            Assert.InRange(l[0] - l[1], 2.4f, 2.6f);     // behind the wall at 8 m: company only
            Assert.Equal(0f, l[2]);                       // at 5 m no sight is needed
            // The level passes tier 1 here, but LogEffects is off, so no tier line may be printed.
            Assert.DoesNotContain(lines, t => t.Contains("Meter tier"));
        }

        [Fact]
        public void SoloModeOffHoldsTheMeterAndEnvironmentOnlyBuildsForEnvironmentEffects()
        {
            // No teammate is present, so only SoloMode matters. With the default, the meter stays
            // at 0 and both unforced triggers answer "not alone". With EnvironmentOnly, 100 s
            // builds 20/60 × 100 ≈ 33.3. ItemDrop is then refused by kind, while Door passes the
            // mode and stops only because there is no door.
            const string round = "round\nload\nplayer me 0 0 0 inside local\nland\nrun 100\napi\napi trigger ItemDrop unforced\napi trigger Door unforced\n";
            var off = HostRun.Run(round);
            var env = HostRun.Run("config General SoloMode EnvironmentOnly\n" + round);
            Assert.Equal(0f, Levels(off)[0]);
            Assert.Equal(new[] { "not alone", "not alone" }, HostRun.Triggers(off));
            Assert.InRange(Levels(env)[0], 32.9f, 33.3f); // 20/min at factor 1
            Assert.Equal("environment effects only", HostRun.Triggers(env)[0]);
            Assert.Equal("no doors", HostRun.Triggers(env)[1]);
        }

        [Fact]
        public void FriendDeadModeActsAsDescribed()
        {
            // After 100 s with bob at 80 m the level is about 50. Once bob dies, the default mode
            // keeps the meter above 40 and allows only environment effects. All treats the dead
            // teammate as absent and builds at 20 × 1.5 = 30/min, so 10 s adds 5. Off freezes the
            // meter at zero and answers triggers "not alone".
            var lines = HostRun.Run(@"
round
load
player me 0 0 0 inside local
player bob 80 0 0 inside
land
run 100
set bob isPlayerDead true
run 1
api
api trigger ItemDrop unforced
config General FriendDeadMode All
run 10
api
api trigger ItemDrop unforced
config General FriendDeadMode Off
run 1
api
api trigger ItemDrop unforced
");
            List<float> l = Levels(lines);
            List<string> t = HostRun.Triggers(lines);
            Assert.True(l[0] > 40f);
            Assert.Equal("environment effects only", t[0]);
            Assert.InRange(l[1] - l[0], 4.9f, 5.1f);     // All: builds at the full distance factor (no one near)
            Assert.Equal("no drop sound", t[1]);          // passes the mode; stops only for want of an item
            Assert.Equal(0f, l[2]);                       // Off: frozen at zero
            Assert.Equal("not alone", t[2]);
        }

        /// <summary>
        /// The factor is 1 up to MinDistance and climbs linearly to the bonus at three times
        /// MinDistance. For example, 50 m with 25 m and 1.5 is halfway between 25 and 75, giving
        /// 1.25. A bonus below 1 still yields 1, and a MinDistance of 0 yields the full bonus.
        /// </summary>
        [Theory]
        [InlineData(10f, 25f, 1.5f, 1f)]
        [InlineData(50f, 25f, 1.5f, 1.25f)]
        [InlineData(75f, 25f, 1.5f, 1.5f)]
        [InlineData(float.PositiveInfinity, 25f, 2f, 2f)]
        [InlineData(50f, 25f, 0.5f, 1f)]
        [InlineData(50f, 0f, 3f, 3f)]
        public void DistanceFactorRisesFromOneToTheBonusAtThreeMinDistances(float nearest, float min, float max, float want)
            => Assert.Equal(want, MeterMath.DistanceFactor(nearest, min, max), 3);

        /// <summary>
        /// Tiers are 25-point bands starting at 25: 24.99 is still tier 0, and exactly 75 is tier
        /// 3.
        /// </summary>
        [Theory]
        [InlineData(24.99f, 0)]
        [InlineData(25f, 1)]
        [InlineData(50f, 2)]
        [InlineData(74.9f, 2)]
        [InlineData(75f, 3)]
        public void TierBands(float level, int tier) => Assert.Equal(tier, MeterMath.Tier(level));

        [Fact]
        public void DrainIgnoresOtherSituationsUntilEmptyAndFrozenResets()
        {
            var ms = new MeterSettings();
            // Default MeterSettings carry the same rates as the scripted tests: 20/min building
            // and a 1.5 distance cap.
            var m = new Meter { Level = 60f };
            m.StartRegroupDrain();
            // While draining, Step ignores the situation passed in, so 1 s takes 60 down to 40
            // even though the situation is Alone.
            m.Step(Situation.Alone, 1f, float.PositiveInfinity, ms);
            Assert.Equal(40f, m.Level, 3);
            // A further 2.5 s would overshoot, so the level is clamped at 0, and reaching 0 ends
            // the drain.
            m.Step(Situation.Alone, 2.5f, float.PositiveInfinity, ms);
            Assert.Equal(0f, m.Level);
            Assert.False(m.Draining);
            // 60 s alone at infinite distance adds 20 × 1.5 = 30, showing normal building resumes
            // after the drain.
            m.Step(Situation.Alone, 60f, float.PositiveInfinity, ms);
            Assert.Equal(30f, m.Level, 3);
            // A zero time step changes nothing, whatever the distance.
            m.Step(Situation.Alone, 0f, 0f, ms);
            Assert.Equal(30f, m.Level, 3);
            // Regrouped takes 30 to 0 within a 0.1 s step, with no drain started.
            m.Step(Situation.Regrouped, 0.1f, 0f, ms);
            Assert.Equal(0f, m.Level);
            // Add clamps at 100.
            m.Add(150f);
            Assert.Equal(100f, m.Level);
            m.Step(Situation.Frozen, 0.1f, 0f, ms);
            Assert.Equal(0f, m.Level);
            // With the level already at 0 there is nothing to drain, so Draining stays false.
            m.StartRegroupDrain();
            Assert.False(m.Draining);
        }
    }
}
