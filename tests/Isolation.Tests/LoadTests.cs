/*
 * Checks start-up by running scripted sessions through HostRun.Run and reading back the output
 * lines and the written config file. The first test checks that loading writes every section and
 * key, including an enabled flag and a weight for each EffectDefs entry. It also checks that no
 * hook fails and that the runner and voice-prompt objects are attached. The second test checks
 * that General Enabled false leaves the day unstarted and the API unavailable.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Isolation.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadWritesEveryEntryHooksAmbientSoundAndMakesTheObjects()
        {
            // The fresh directory lets the test read the config file that this one run writes,
            // with no leftovers from other runs.
            string dir = HostRun.NewConfigDir();
            // Triggers gives one result per api trigger, in script order. The first LightFlicker
            // comes right after the ambient command and is refused as "vanilla ambient sound". The
            // second, 0.1 s later, returns an empty result.
            var lines = HostRun.Run("round\nload\nobjects\nplayer me 0 0 0 inside local\nplayer bob 80 0 0 inside\nlight l1 3 2 0\nland\nrun 1\n"
                + "ambient\nrun 7.9\napi trigger LightFlicker\nrun 0.1\napi trigger LightFlicker\n", dir);
            string cfg = File.ReadAllText(Path.Combine(dir, "talvotor.isolation.cfg"));
            foreach (string section in new[] { "General", "Meter", "Pacing", "Effects", "Voice", "Safety", "Debug" })
                Assert.Contains("[" + section + "]", cfg);
            foreach (string key in new[] { "Enabled", "SurpriseMode", "MeterCorner", "Intensity", "SoloMode", "FriendDeadMode", "BuildPerMinute", "MinDistance",
                "DistanceBonusMax", "RegroupDistance", "VoiceRange", "DecayPerMinuteCompany", "DecayPerMinuteOutside", "GlobalGapStart", "GlobalGapEnd",
                "CooldownScale", "MaxPerDay", "SilhouetteNameTag", "MirageFallback", "ShareMyVoiceAnswer", "EnemyBlockRadius", "ChaseBlockRadius",
                "FearBlock", "QuietAfterDangerSeconds", "LogEffects", "TriggerNow" })
                Assert.Contains("\n" + key + " = ", cfg);
            // Every effect id must appear as enabled by default with its own Id + "Weight" key, so
            // a new EffectDefs entry is covered without editing this test.
            foreach (string id in EffectDefs.All.Select(d => d.Id))
            {
                Assert.Contains("\n" + id + " = true", cfg);
                Assert.Contains("\n" + id + "Weight = ", cfg);
            }
            Assert.Contains(lines, l => HostRun.Text(l).StartsWith("Info Isolation: Isolation 1.0.2 loaded. Enabled=True"));
            Assert.DoesNotContain(lines, l => l.Contains("Hook target missing") || l.Contains("Couldn't hook"));
            Assert.Contains(lines, l => l.Contains("object Isolation.Runner on 'IsolationRunner'"));
            Assert.Contains(lines, l => l.Contains("object Isolation.VoicePrompt on 'IsolationRunner'"));
            Assert.Equal(new[] { "vanilla ambient sound", "" }, HostRun.Triggers(lines));
        }

        [Fact]
        public void DisabledKeepsTheDayInactive()
        {
            // LogEffects is on, so a started day would surely log; 120 s on the ground must still
            // log no "Day started" line.
            var lines = HostRun.Run("config General Enabled false\nconfig Debug LogEffects true\nround\nload\nplayer me 0 0 0 inside local\n"
                + "player bob 80 0 0 inside\nland\nrun 120\napi\napi trigger Door\n");
            Assert.Contains(lines, l => HostRun.Text(l) == "Info Isolation: Isolation 1.0.2 loaded. Enabled=False");
            Assert.DoesNotContain(lines, l => l.Contains("Day started"));
            // Single also asserts that the script's one api command produced exactly one api line.
            var api = HostRun.ApiLines(lines).Single();
            Assert.Equal("False", api["Available"]);
            Assert.Equal("0.0", api["Level"]);
            Assert.Equal("not available", HostRun.Triggers(lines).Single());
        }
    }
}
