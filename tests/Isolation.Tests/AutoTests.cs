/*
 * Lets the automatic rolls run over long stretches of a round and checks their pacing from the
 * effect lines that LogEffects writes. It checks how many effects fire, how early the first may
 * fire, which ids are allowed and the gap between repeats of one effect.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Isolation.Tests
{
    public class AutoTests
    {
        // A door out of sight behind a wall, a light beside the player and a visible spot for a name tag.
        private const string Level = @"
light l1 3 2 0
floor -40 -40 40 40 0
node -14 0 14
door d1 10 0 10
wall w1 5 1 5 1 4 1
";

        /// <summary>
        /// Reads (time, id) from each "Debug Isolation: Effect &lt;id&gt; ..." line; the id is word
        /// 3 of the text.
        /// </summary>
        private static List<(float at, string id)> Fired(IEnumerable<string> lines)
            => lines.Where(l => HostRun.Text(l).StartsWith("Debug Isolation: Effect "))
                .Select(l => (HostRun.At(l), HostRun.Text(l).Split(' ')[3])).ToList();

        [Fact]
        public void EffectsFireByWeightWithCooldownsDayCapsAndMaxPerDay()
        {
            var lines = HostRun.Run(@"
config Debug LogEffects true
config General Intensity 3
config Pacing CooldownScale 0.1
config Pacing MaxPerDay 12
config Effects NameTagWeight 20
round
load
player me 0 0 0 inside local
player bob 80 0 0 inside
model bob
" + Level + @"
land
api suppress 300
run 1500
");
            var fired = Fired(lines);
            Assert.Equal(12, fired.Count);
            // MaxPerDay 12 caps the count, suppress 300 holds everything back for the first 300 s,
            // and NameTag fires only once despite its weight of 20, so its day cap wins over
            // weight.
            Assert.All(fired, f => Assert.True(f.at >= 300f));
            Assert.Single(fired, f => f.id == "NameTag");
            foreach (var def in EffectDefs.All)
            {
                var at = fired.Where(f => f.id == def.Id).Select(f => f.at).ToList();
                // The minimum gap is each effect's Cooldown scaled by the CooldownScale of 0.1 set
                // above.
                for (int i = 1; i < at.Count; i++) Assert.True(at[i] - at[i - 1] >= def.Cooldown * 0.1f, def.Id + " fired inside its cooldown");
            }
        }

        [Fact]
        public void EnvironmentOnlyFiresEnvironmentEffectsAfterGraceAndWeightZeroNeverFires()
        {
            var lines = HostRun.Run(@"
config Debug LogEffects true
config General Intensity 3
config General SoloMode EnvironmentOnly
config Effects LightFlickerWeight 0
round
load
player me 0 0 0 inside local
scrap s1 -10 0 -10
" + Level + @"
land
run 600
");
            var fired = Fired(lines);
            Assert.NotEmpty(fired);
            // The landing grace lasts 90 s, and with LightFlicker at weight 0, Door is the only
            // effect left to fire in EnvironmentOnly mode.
            Assert.True(fired[0].at >= 90f);
            Assert.All(fired, f => Assert.Equal("Door", f.id));
        }
    }
}
