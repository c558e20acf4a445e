/*
 * Runs each effect in full rounds of the test host and checks what it leaves in the log. That
 * means sound lines with clip, volume and distance; fx dumps of lights, tags, figures and the
 * flashlight; and the reasons Api.Trigger gives. Run and Only share one scene for most effects,
 * while other tests build their own scripts to take away what an effect needs. Sounds and Fx parse
 * the host's output text, so they depend on its exact wording.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Xunit;

namespace Isolation.Tests
{
    /// <summary>
    /// Each effect run in the example host, first by automatic rolls (only that effect switched on,
    /// meter full, after the landing grace), then by Api.Trigger, and the reasons it gives when the
    /// scene lacks what it needs.
    /// </summary>
    public class EffectTests
    {
        // me at the origin facing +z, bob 80 m east. The south wall hides the nodes at z -12 and -28 and
        // door d1; the north wall hides the node at z 13; the node at (-14, 0, 14) is in plain view 45°
        // to the left. A corridor leads north from z 20.
        private const string Scene = @"
config Debug LogEffects true
config Pacing CooldownScale 0.1
config General Intensity 3
round
load
player me 0 0 0 inside local
player bob 80 0 0 inside
model bob
floor -40 -40 40 20 0 Concrete
floor -4 20 4 45 0 Catwalk
surface Concrete
surface Catwalk
wall south 0 1 -6 8 4 0.5
wall north 0 1 6 4 4 0.5
node 0 0 -12
node 0 0 -28
node 0 0 13
node 0 0 32
node -14 0 14
door d1 0 0 -15
door d2 -3 0 -16 locked
light l1 3 3 3
light l2 -3 3 5
light l3 0 3 -30
scrap bolt -20 0 -20
carry bob airhorn drop grab pocket
walkie me on
flashlight me on
breaker on
";
        /// <summary>
        /// A line said just before the forced trigger, marking where a run splits into its
        /// automatic and triggered parts.
        /// </summary>
        private const string Mark = "-- trigger";

        /// <summary>
        /// The scene with only <paramref name="id"/> switched on: automatic rolls from the end of the
        /// landing grace (90 s) to 130 s, then the marker, a forced trigger and <paramref name="after"/>.
        /// </summary>
        private static (List<string> auto, List<string> trig) Run(string id, string extra, string after)
        {
            // Only's config lines come first, so every other effect is switched off from the start
            // of the script.
            var s = new StringBuilder(Only(id));
            // The timeline is: land, wait 1 s, fill the meter, then 130 s of automatic rolls
            // reaching past the 90 s grace, with the forced trigger right after the marker.
            s.Append(Scene).Append(extra).Append("\nland\nrun 1\napi add 100\nrun 130\nsay ").Append(Mark).Append("\napi trigger ").Append(id).Append('\n').Append(after);
            List<string> lines = HostRun.Run(s.ToString());
            int m = lines.FindIndex(l => HostRun.Text(l) == Mark);
            // The automatic part must have fired the effect at least once, and the first trigger
            // result, the forced one, must be a success.
            Assert.Contains(lines.Take(m), l => HostRun.Text(l).StartsWith("Debug Isolation: Effect " + id + " at level"));
            Assert.Equal("", HostRun.Triggers(lines)[0]);
            // The triggered part starts at the marker line itself.
            return (lines.Take(m).ToList(), lines.Skip(m).ToList());
        }

        /// <summary>Config lines that switch every other effect off.</summary>
        private static string Only(string id) => string.Concat(EffectDefs.All.Where(d => d.Id != id).Select(d => "config Effects " + d.Id + " false\n"));

        private sealed class Sound { public float At, Vol, Dist; public string Clip; public bool Loop; }

        /// <summary>"sound CLIP at (x, y, z) vol V [looping] (D m away)" lines.</summary>
        private static List<Sound> Sounds(IEnumerable<string> lines, string clipPart) => lines
            .Where(l => HostRun.Text(l).StartsWith("sound ") && HostRun.Text(l).Split(' ')[1].Contains(clipPart))
            .Select(l =>
            {
                // For "sound bolt-drop at (1, 0, 2) vol 0.8 (12.3 m away)", w[1] is the clip, the
                // word after "vol" is the volume, and w[Length - 3] is "(12.3", the distance.
                string[] w = HostRun.Text(l).Split(' ');
                int v = System.Array.IndexOf(w, "vol");
                return new Sound
                {
                    At = HostRun.At(l), Clip = w[1], Vol = Num(w[v + 1]), Loop = w.Contains("looping"),
                    Dist = Num(w[w.Length - 3].TrimStart('(')),
                };
            }).ToList();

        private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        /// <summary>
        /// Returns the text of fx dump lines whose subject begins with the given start.
        /// </summary>
        private static List<string> Fx(IEnumerable<string> lines, string start) => lines.Select(HostRun.Text).Where(t => t.StartsWith("fx " + start)).ToList();

        [Fact]
        public void ItemDropPlaysTheTeammatesDropSoundAtAHiddenNode()
        {
            var (auto, trig) = Run("ItemDrop", "", "run 1");
            foreach (Sound s in Sounds(auto.Concat(trig), "-drop"))
            {
                Assert.Equal("airhorn-drop", s.Clip);
                // Only the nodes at (0, 0, -12) and (0, 0, 13) are both 8–18 m off and hidden.
                Assert.InRange(s.Dist, 8f, 18f);
            }
            Assert.Single(Sounds(trig, "-drop"));
        }

        [Fact]
        public void ItemDropFallsBackToScrapThenToAnyItemAndNeedsAHiddenSpot()
        {
            List<string> lines = HostRun.Run(Scene + @"
itemtype whoopie
land
run 16
carry bob none
api trigger ItemDrop
run 1
set bolt isInShipRoom true
orbit
run 1
land
run 16
api trigger ItemDrop
run 1
move south 100 0 100
move north 100 0 -100
api trigger ItemDrop
");
            // Bob carries nothing, so the first drop falls back to the bolt; with both walls moved
            // away, no node is hidden any more.
            Assert.Equal(new[] { "", "", "no hidden spot" }, HostRun.Triggers(lines));
            List<Sound> drops = Sounds(lines, "-drop");
            Assert.Equal("bolt-drop", drops[0].Clip);
            // the second day caches no scrap (it lies in the ship): any item type with a drop sound
            Assert.Equal(2, drops.Count);
        }

        [Fact]
        public void DoorPlaysTheOppositeClipOfAnUnlockedDoorOutOfSight()
        {
            var (auto, trig) = Run("Door", "", "run 1\nset d1 isLocked true\napi trigger Door\nset d1 isLocked false\nmove south 100 0 100\napi trigger Door");
            List<Sound> s = Sounds(auto.Concat(trig), "door-");
            Assert.NotEmpty(s);
            // d2 is locked: every sound comes from d1, 15 m away, which is closed, so it opens
            Assert.All(s, x => { Assert.Equal("door-open", x.Clip); Assert.Equal(15f, x.Dist, 1); });
            // After the forced success, a locked d1 and then a d1 no longer behind the wall both
            // leave no door to use.
            Assert.Equal(new[] { "", "no hidden door", "no hidden door" }, HostRun.Triggers(trig));
        }

        [Fact]
        public void DoorWantsACachedDoorAndPlaysClosingForAnOpenOne()
        {
            List<string> lines = HostRun.Run(Scene.Replace("door d1 0 0 -15", "door d1 0 0 -15 open").Replace("door d2 -3 0 -16 locked", "door d2 -3 0 -16 haunted") + @"
land
run 1
api trigger Door
run 15
api trigger Door
");
            // One second after landing no door is cached yet, while at sixteen seconds the open d1
            // plays closing. The haunted d2 is closed and unlocked and would have played
            // door-open, so the single door-close sound shows it was passed over.
            Assert.Equal(new[] { "no doors", "" }, HostRun.Triggers(lines));
            Assert.Equal("door-close", Assert.Single(Sounds(lines, "door-")).Clip);
        }

        [Fact]
        public void WalkieStaticPlaysStartStaticAndStopOnTheSwitchedOnWalkie()
        {
            var (auto, trig) = Run("WalkieStatic", "", "run 0.5\nfx\nrun 3");
            Assert.NotEmpty(Sounds(auto, "walkie-start"));
            float start = Sounds(trig, "walkie-start").Single().At;
            Sound stat = Sounds(trig, "IsolationStatic").Single();
            Sound stop = Sounds(trig, "walkie-stop").Single();
            // Within one trigger the order is the start click, then the looping static after a
            // short gap, then the stop click; the fx dump 0.5 s in catches the static still
            // sounding.
            Assert.True(stat.Loop);
            Assert.Equal(0.55f, stat.Vol, 2);
            Assert.InRange(stat.At - start, 0.35f, 0.5f);
            Assert.InRange(stop.At - stat.At, 0.55f, 1.5f);
            Assert.Contains("fx sounding on IsolationFx: IsolationStatic vol 0.55 looping", Fx(trig, "sounding on IsolationFx"));
        }

        [Fact]
        public void WalkieStaticNeedsAnOnWalkieAndStopsForARealTransmission()
        {
            List<string> lines = HostRun.Run(Scene + @"
walkie bob on
land
run 16
walkie me off
api trigger WalkieStatic
walkie me on
walkie me flat
api trigger WalkieStatic
walkie me charged
walkie bob talk
api trigger WalkieStatic
walkie bob quiet
api trigger WalkieStatic
run 0.6
walkie bob talk
run 2
fx
");
            // An off walkie and a flat one both count as not switched on, and while bob talks on
            // his walkie the trigger is refused.
            Assert.Equal(new[] { "no switched-on walkie", "no switched-on walkie", "real transmission", "" }, HostRun.Triggers(lines));
            // Bob starting to talk 0.6 s into the static cuts it off.
            Assert.Single(Sounds(lines, "IsolationStatic"));
            // cut short: no stop sound, nothing left sounding
            Assert.Empty(Sounds(lines, "walkie-stop"));
            Assert.Empty(Fx(lines, "sounding on IsolationFx"));
        }

        [Fact]
        public void LightFlickerTriggersPoweredLightsNearby()
        {
            // l4 has no flicker trigger and l5 is off, so only l1 and l2 flicker; l3 is 30 m away.
            var (auto, trig) = Run("LightFlicker", "light l4 2 3 -2 noflicker\nlight l5 -2 3 -2 off", "run 2\nfx");
            List<string> fx = Fx(trig, "light ");
            Assert.Equal(2, fx.Count);
            Assert.Contains(fx, t => t.StartsWith("fx light Light l1 flickered"));
            Assert.Contains(fx, t => t.StartsWith("fx light Light l2 flickered"));
        }

        [Fact]
        public void LightFlickerRefusesWithThePowerOffOrNoLightsNear()
        {
            List<string> lines = HostRun.Run(Scene + @"
land
run 16
breaker off
api trigger LightFlicker
breaker on
set rm powerOffPermanently true
api trigger LightFlicker
set rm powerOffPermanently false
move me 25 0 -25
api trigger LightFlicker
fx
");
            // A tripped breaker and permanent power loss both give "power off", and from (25, 0,
            // -25) the nearest light, l3, is about 26 m away.
            Assert.Equal(new[] { "power off", "power off", "no lights nearby" }, HostRun.Triggers(lines));
            Assert.Empty(Fx(lines, "light "));
        }

        [Fact]
        public void FootstepsBehindApproachAndStopWhenLookedAt()
        {
            var (auto, trig) = Run("FootstepsBehind", "", "run 1.2\nface me 180\nsay -- turned\nrun 3");
            Assert.NotEmpty(Sounds(auto, "Concrete-step"));
            List<Sound> steps = Sounds(trig, "Concrete-step");
            // The first step lands 3–10 m away, and each later step is no farther than the one
            // before, so the steps approach.
            Assert.InRange(steps[0].Dist, 3f, 10f);
            for (int i = 1; i < steps.Count; i++) Assert.True(steps[i].Dist <= steps[i - 1].Dist + 0.01f);
            float turned = HostRun.At(trig.First(l => HostRun.Text(l) == "-- turned"));
            Assert.DoesNotContain(steps, s => s.At > turned + 0.01f);
        }

        [Fact]
        public void FootstepsAheadRunAwayAlongThePathAndStopWhenApproached()
        {
            var (auto, trig) = Run("FootstepsAhead", "", "run 3\nsay -- again\napi trigger FootstepsAhead\nrun 0.1\nmove me 0 0 10\nsay -- near\nrun 3");
            Assert.NotEmpty(Sounds(auto, "-step"));
            int again = trig.FindIndex(l => HostRun.Text(l) == "-- again");
            List<Sound> steps = Sounds(trig.Take(again), "-step");
            Assert.True(steps.Count >= 4);
            // The first step is at the node 13 m ahead, hidden by the north wall, and the steps
            // then move away up the corridor.
            Assert.Equal(13f, steps[0].Dist, 1);
            for (int i = 1; i < steps.Count; i++) Assert.True(steps[i].Dist > steps[i - 1].Dist);
            float near = HostRun.At(trig.First(l => HostRun.Text(l) == "-- near"));
            // The second run is cut off once the player moves 10 m towards it.
            Assert.DoesNotContain(Sounds(trig.Skip(again), "-step"), s => s.At > near + 0.01f);
        }

        [Fact]
        public void FriendItemPlaysThePocketSoundAtAHiddenNode()
        {
            var (auto, trig) = Run("FriendItem", "", "run 1\ncarry bob none\napi trigger FriendItem");
            List<Sound> s = Sounds(auto.Concat(trig), "airhorn-");
            Assert.NotEmpty(s);
            // Only the pocket clip of bob's airhorn is used, 10–21.2 m away, and with nothing
            // carried the trigger is refused.
            Assert.All(s, x => { Assert.Equal("airhorn-pocket", x.Clip); Assert.InRange(x.Dist, 10f, 21.2f); });
            Assert.Equal("teammate carries nothing", HostRun.Triggers(trig)[1]);
        }

        [Fact]
        public void FlashlightStutterDipsTheHeldLightAndRestoresIt()
        {
            // Fourteen single frames, each followed by a dump, cover 0.7 s, longer than the at
            // most 0.6 s a dip plan lasts.
            string frames = string.Concat(Enumerable.Repeat("frames 1\nfx\n", 14));
            var (auto, trig) = Run("FlashlightStutter", "", frames + "api trigger FlashlightStutter\n" + frames + "flashlight me off\napi trigger FlashlightStutter");
            List<string> fx = Fx(trig, "me-flashlight bulb");
            // frames are 0.05 s apart and the dips at least 0.026 s long: two runs show some
            List<string[]> dips = fx.Select(t => t.Split(' ')).Where(w => w[3] != "400").ToList();
            Assert.NotEmpty(dips);
            foreach (string[] dip in dips)
            {
                // A dip scales the bulb's 400 by 0.1–0.3, giving 40–120, and scales the glow of 20
                // by the same factor.
                Assert.InRange(Num(dip[3]), 0.1f * 400f, 0.3f * 400f);
                Assert.Equal(Num(dip[3]) / 400f, Num(dip[5]) / 20f, 0.01);
            }
            // The last dump shows both values back at full strength.
            Assert.Equal("fx me-flashlight bulb 400 glow 20", fx.Last());
            Assert.NotEmpty(Sounds(trig, "flashlight-flicker"));
            Assert.Equal("no switched-on flashlight in hand", HostRun.Triggers(trig)[2]);
        }

        [Fact]
        public void NameTagFadesInAtTheEdgeOfViewAndVanishesWhenLookedAt()
        {
            var (auto, trig) = Run("NameTag", "", "frames 2\nfx\nrun 0.2\nfx\nface me -45\nrun 0.3\nfx");
            List<string> tags = Fx(trig, "tag ");
            Assert.Equal(2, tags.Count);
            // Two frames in, the tag is half faded in, and 0.2 s later it is fully in. Once the
            // player faces the node at -45° the tag is gone, which leaves exactly two tag lines.
            Assert.StartsWith("fx tag \"bob\" at (-14, 2.2, 14) alpha 0.5 (canvas copy)", tags[0]);
            Assert.StartsWith("fx tag \"bob\" at (-14, 2.2, 14) alpha 1 (canvas copy)", tags[1]);
        }

        [Fact]
        public void NameTagFallsBackToTextFadesOutAndWantsAVisibleSpot()
        {
            List<string> lines = HostRun.Run(Scene.Replace("model bob", "model bob nocanvas") + @"
land
run 16
api trigger NameTag
run 0.3
fx
run 2
fx
wall west -7 1 7 1 4 1
api trigger NameTag
");
            Assert.Equal(new[] { "", "no visible spot" }, HostRun.Triggers(lines));
            // With no canvas to copy, the tag is plain text and has faded out by the dump 2 s
            // later; after that, the west wall leaves no visible node.
            Assert.StartsWith("fx tag \"bob\" at (-14, 2.2, 14) alpha 1 (text)", Assert.Single(Fx(lines, "tag ")));
        }

        [Fact]
        public void SilhouetteShowsTheBakedPoseBrieflyWithItsTag()
        {
            var (auto, trig) = Run("Silhouette", "config Effects SilhouetteNameTag true", "frames 1\nfx\nrun 1.1\nfx\napi trigger Silhouette\nframes 1\nface me -45\nframes 2\nfx");
            List<string> fx = Fx(trig, "figure").Concat(Fx(trig, "tag ")).ToList();
            // One dump shows the figure and its tag, and 1.1 s later both are gone. The second
            // figure vanishes once looked at, so these are the only two lines.
            Assert.Equal(new[] { "fx figure at (-14, 0, 14) mesh 300 vertices", "fx tag \"bob\" at (-14, 2.2, 14) alpha 1 (canvas copy)" }, fx);
            Assert.Equal("", HostRun.Triggers(trig)[1]);
        }

        [Fact]
        public void SilhouetteNeedsAPoseAndAVisibleSpot()
        {
            List<string> lines = HostRun.Run(Scene + @"
land
run 16
set bob isCrouching true
api trigger Silhouette
set bob isCrouching false
wall west -7 1 7 1 4 1
api trigger Silhouette
");
            // A crouching bob gives no pose to copy, and the west wall hides the only visible
            // node.
            Assert.Equal(new[] { "no usable pose to copy", "no visible spot" }, HostRun.Triggers(lines));
        }

        // bob was with me, then walks off; carol hosts; bob's PC has a Mirage line and shares it
        private const string Voice = @"
config Voice ShareMyVoiceAnswer Yes
mod Concentus.Oggfile
config Debug LogEffects true
config Pacing CooldownScale 0.1
config General Intensity 3
round
load
player me 0 0 0 local inside
player bob 3 0 0 inside
player carol 60 0 0
host carol
mirage bob say me where are you
floor -40 -40 40 20 0
wall south 0 1 -6 8 4 0.5
node 0 0 -28
node 0 0 -12
land
run 2
move bob 80 0 0
run 1
";

        [Fact]
        public void NameCallPlaysTheCachedVoiceMuffledFromAFarHiddenNode()
        {
            List<string> lines = HostRun.Run(Only("NameCall") + Voice + "api add 100\nrun 0.3\nwait\nrun 130\nwait\nrun 0.5\napi trigger NameCall\nframes 1\nfx\nrun 5\napi trigger NameCall\n");
            Assert.Contains(lines, l => HostRun.Text(l).StartsWith("Debug Isolation: Effect NameCall at level"));
            List<Sound> calls = Sounds(lines, "IsolationVoice");
            // At least the automatic call and the forced one must be heard.
            Assert.True(calls.Count >= 2);
            // only the node 28 m away is 20–35 m off; the voice comes from 1.6 m above it
            Assert.All(calls, c => { Assert.Equal(28.0f, c.Dist, 1); Assert.Equal(1f, c.Vol); });
            Assert.Contains(Fx(lines, "sounding on IsolationFx"), t => t.StartsWith("fx sounding on IsolationFx: IsolationVoice vol 1 muffled to 2500 Hz with reverb"));
            // both fetches of the day are used up: the next call has no clip
            Assert.Equal(new[] { "", "no voice clip" }, HostRun.Triggers(lines));
        }

        [Fact]
        public void NameCallWaitsAMinuteAfterMimicRadioAndNeedsAFarHiddenNode()
        {
            // The radio plays for 1 s and then 50 s pass, so even a trigger with ignoredanger is
            // refused because of the radio. 11 s later, past the minute, moving the south wall
            // away leaves no hidden node, and putting it back lets the call through.
            List<string> lines = HostRun.Run("mod MimicPlus\n" + Voice + "api add 60\nrun 0.3\nwait\nrun 0.5\nmimic radio on\nrun 1\nmimic radio off\nrun 50\napi trigger NameCall ignoredanger\nrun 11\nmove south 100 0 100\napi trigger NameCall\nmove south 0 1 -6\napi trigger NameCall\n");
            Assert.Equal(new[] { "Mimic+ radio just played", "no hidden spot", "" }, HostRun.Triggers(lines));
        }
    }
}
