/*
 * Runs whole scripted rounds through HostRun and checks what a caller of the Api sees. That covers
 * the reason each trigger returns, the fields of the state line that "api" prints, the one-shot
 * TriggerNow config entry and the meter bar drawn on screen. Each test runs its script in one call
 * and then reads the logged lines with HostRun's parsers, so the expected values depend on the
 * exact order and timing of the script.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Isolation.Tests
{
    public class ApiTests
    {
        [Fact]
        public void ApiFromACaller()
        {
            // MaxPerDay 0 keeps automatic rolls from firing, so every effect here comes from an
            // api trigger, and CooldownScale 0.1 shortens cooldowns tenfold.
            var lines = HostRun.Run(@"
config Debug LogEffects true
config Pacing MaxPerDay 0
config Pacing CooldownScale 0.1
config Effects Door false
round
load
player me 0 0 0 inside local
player bob 80 0 0 inside
light l1 3 2 0
floor -40 -40 40 40 0
node 14 0 14
model bob
api add 30
api trigger Door
land
run 1
api
api trigger Nope
api trigger LightFlicker unforced
api add 30
api trigger LightFlicker unforced
api trigger Door
set me isInsideFactory false
run 0.3
api trigger LightFlicker
set me isInsideFactory true
run 90
api trigger LightFlicker unforced
api trigger ItemDrop unforced
run 2
api trigger LightFlicker unforced
api trigger NameTag
run 94
api trigger NameTag unforced
api add -200
api
move bob 20 0 0
run 0.5
api trigger LightFlicker unforced
api effects
");
            // The reasons come in script order. The 30 points added before land are dropped, so
            // LightFlicker misses its tier, and the next 30 reach it only to meet the landing
            // grace. A forced trigger skips the grace but not the inside rule. After 90 s
            // LightFlicker fires, ItemDrop finds it still running, and 2 s later LightFlicker is
            // in cooldown. The forced NameTag counts toward its day cap. With bob 20 m away, "not
            // alone" comes back even at level zero.
            Assert.Equal(new[] { "not available", "unknown effect", "tier not reached", "grace", "effect off in config", "not inside",
                "", "another effect is running", "cooldown", "", "day cap", "not alone" }, HostRun.Triggers(lines));
            var api = HostRun.ApiLines(lines);
            Assert.Equal("2", api[0]["ApiVersion"]);
            Assert.Equal("True", api[0]["Available"]);
            Assert.True(HostRun.Level(api[0]) < 1f);     // AddLevel before the day is dropped
            Assert.Equal("0.0", api[1]["Level"]);          // and takes away within the day
            Assert.Equal("0", api[1]["Tier"]);
            Assert.Equal("False", api[0]["VoicePromptOpen"]);
            Assert.NotEqual("", api[0]["VoiceSharing"]);
            Assert.Contains(lines, l => HostRun.Text(l) == "api Effects=" + string.Join(",", EffectDefs.All.Select(d => d.Id)));
            Assert.Contains(lines, l => HostRun.Text(l).StartsWith("Debug Isolation: Effect LightFlicker (triggered) at level"));
        }

        [Fact]
        public void TriggerNowFiresOnceAndResetsToNone()
        {
            string dir = HostRun.NewConfigDir();
            var lines = HostRun.Run(@"
round
load
player me 0 0 0 inside local
player bob 80 0 0 inside
light l1 3 2 0
land
run 1
config Debug TriggerNow LightFlicker
run 3
config Debug TriggerNow Door
run 1
", dir);
            var texts = lines.Select(HostRun.Text).ToList();
            Assert.Equal(new[] { "Info Isolation: TriggerNow LightFlicker: fired", "Info Isolation: TriggerNow Door: no doors" },
                texts.Where(t => t.Contains("TriggerNow")));
            // The entry is written back as None after being handled, whether the effect fired or
            // not, so it acts once.
            Assert.Contains("TriggerNow = None", File.ReadAllLines(Path.Combine(dir, "talvotor.isolation.cfg")));
        }

        [Fact]
        public void MeterBarIsDrawnInTheCornerWithTheTierColourAndLevelWidth()
        {
            const string day = "round\nload\nplayer me 0 0 0 inside local\nplayer bob 80 0 0 inside\nland\nrun 0.5\napi add 59.5\nrun 1\ngui\napi\n";
            var lines = HostRun.Run("config General SurpriseMode false\nconfig General MeterCorner BottomRight\n" + day);
            var bar = lines.Select(HostRun.Text).Where(t => t.StartsWith("gui Texture")).ToList();
            float level = HostRun.Level(HostRun.ApiLines(lines).Single());
            Assert.Equal(2, bar.Count);
            // The background is 120 × 6 px, black at 0.6 alpha, and the fill starts at the same
            // corner in the colour of the tier reached.
            Assert.Equal("gui Texture (1788, 1062, 120, 6) RGBA(0.000, 0.000, 0.000, 0.600)", bar[0]);
            Assert.StartsWith("gui Texture (1788, 1062, ", bar[1]);
            Assert.EndsWith(", 6) RGBA(1.000, 0.550, 0.100, 0.600)", bar[1]);
            float width = float.Parse(bar[1].Split(", ")[2], System.Globalization.CultureInfo.InvariantCulture);
            // The fill is level × 1.2 px wide, so a level of 100 fills the 120 px background and a
            // level near 60 gives about 72 px.
            Assert.InRange(width, level * 1.2f - 0.1f, level * 1.2f + 0.1f);
            // The same day without SurpriseMode false draws no bar at all.
            Assert.DoesNotContain(HostRun.Run(day), l => l.Contains("gui Texture"));
        }
    }
}
