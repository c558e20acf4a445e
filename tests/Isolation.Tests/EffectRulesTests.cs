/*
 * Calls the effect helpers directly against a scene that the test host builds in this process,
 * without running rounds. It covers Fx's spot checks, node and bearing searches, its pooled audio
 * sources and static clip, and also DipPlan, StaticNoise and LevelCache. Fx's pool and LevelCache
 * are static, so the constructor and some tests clear them first; each test then adds walls,
 * nodes, players or enemies through Do before querying.
 */
using System;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Isolation.Tests
{
    /// <summary>
    /// The rules the effects rest on, in a scene the example host sets up in this process: spot
    /// checks and queries, the source pool and its fades, the dip plan, the static noise and the
    /// level cache.
    /// </summary>
    public class EffectRulesTests
    {
        /// <summary>
        /// The scenario that owns this test's players and objects; Do feeds it script lines.
        /// </summary>
        private readonly IsolationHost.Scenario _s;

        /// <summary>
        /// xUnit builds a new instance for each test, so the shared engine scene, NavMesh and level
        /// cache are reset before every one.
        /// </summary>
        public EffectRulesTests()
        {
            EngineLoop.UnloadScene();
            NavMesh.RemoveAllAreas();
            LevelCache.Clear();
            _s = new IsolationHost.Scenario(HostRun.NewConfigDir());
            // me at the origin facing +z on a floor 80 m wide
            Do("round\nplayer me 0 0 0 inside local\nfloor -40 -40 40 40 0");
        }

        private void Do(string lines) => _s.Run(lines.Split('\n'));
        private PlayerControllerB Me => _s.Player("me");
        private Camera Cam => Me.gameplayCamera;
        private static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

        [Fact]
        public void CheckKeepsTheRangeTheViewConeAndTheSightLine()
        {
            // This wall stands 6 m behind the player, to the south, and decides the Hidden and
            // Visible checks below.
            Do("wall w 0 1 -6 8 4 0.5");
            var q = new Fx.Query { MinDist = 8f, MaxDist = 18f };
            Assert.False(Fx.Check(Me, Cam, q, V(0, 0, 5)));
            Assert.True(Fx.Check(Me, Cam, q, V(0, 0, 10)));
            // Distance alone: 5 m is under MinDist 8, 10 m is inside the range, and 19 m is past
            // MaxDist 18.
            Assert.False(Fx.Check(Me, Cam, q, V(0, 0, 19)));

            var cone = new Fx.Query { MinDist = 8f, MaxDist = 30f, MinAngle = 35f, MaxAngle = 60f, SightHeight = 1.6f };
            Assert.False(Fx.Check(Me, Cam, cone, V(0, 0, 15)));
            Assert.True(Fx.Check(Me, Cam, cone, V(-10, 0, 10)));
            // Angles are measured from the view direction. (0, 0, 15) is 0° off and too central,
            // (-10, 0, 10) is 45°, and (-10, 0, -1) is about 96°, past MaxAngle.
            Assert.False(Fx.Check(Me, Cam, cone, V(-10, 0, -1)));
            // MaxAngle 0 turns the cone off, MinAngle alone does nothing
            cone.MaxAngle = 0f;
            Assert.True(Fx.Check(Me, Cam, cone, V(0, 0, 15)));

            var hidden = new Fx.Query { MinDist = 8f, MaxDist = 18f, Hidden = true, SightHeight = 0.3f };
            var visible = new Fx.Query { MinDist = 8f, MaxDist = 18f, Visible = true, SightHeight = 0.3f };
            var both = new Fx.Query { MinDist = 8f, MaxDist = 18f, Hidden = true, Visible = true, SightHeight = 0.3f };
            Assert.True(Fx.Check(Me, Cam, hidden, V(0, 0, -12)));
            Assert.False(Fx.Check(Me, Cam, visible, V(0, 0, -12)));
            Assert.False(Fx.Check(Me, Cam, hidden, V(0, 0, 12)));
            Assert.True(Fx.Check(Me, Cam, visible, V(0, 0, 12)));
            // (0, 0, -12) lies behind the south wall and (0, 0, 12) in the open, and asking for
            // both Hidden and Visible never passes.
            Assert.False(Fx.Check(Me, Cam, both, V(0, 0, -12)));
            Assert.False(Fx.Check(Me, Cam, both, V(0, 0, 12)));

            // the sight line ends SightHeight above the point: a low wall hides the feet, not the head
            Do("wall low 0 0.5 6 8 1 0.5");
            Assert.True(Fx.Check(Me, Cam, hidden, V(0, 0, 12)));
            hidden.SightHeight = 2.4f;
            // The low wall's top is at 1 m, so a sight line ending 0.3 m up meets it while one
            // ending 2.4 m up clears it.
            Assert.False(Fx.Check(Me, Cam, hidden, V(0, 0, 12)));
        }

        [Fact]
        public void CommonRulesKeepToOurFloorAwayFromPlayersTheirLineAndEnemies()
        {
            Do("player bob 30 0 0 inside");
            // A point 5 m above the floor fails unless the last argument is true, which lifts the
            // floor rule.
            Assert.False(Fx.PassesCommonRules(V(0, 5, 10), Me, false));
            Assert.True(Fx.PassesCommonRules(V(0, 5, 10), Me, true));
            Assert.True(Fx.PassesCommonRules(V(0, 0, 10), Me, false));
            // 13 m from bob
            Assert.False(Fx.PassesCommonRules(V(25, 0, 12), Me, false));
            // 20 m from bob but 17° off the line towards him
            Assert.False(Fx.PassesCommonRules(V(10, 0, 3), Me, false));
            // bob outside the facility: only his distance counts
            Do("set bob isInsideFactory false");
            Assert.True(Fx.PassesCommonRules(V(10, 0, 3), Me, false));
            Assert.False(Fx.PassesCommonRules(V(25, 0, 12), Me, false));
            // a dead player counts for nothing
            Do("set bob isPlayerDead true");
            Assert.True(Fx.PassesCommonRules(V(25, 0, 12), Me, false));

            Do("enemy e EnemyAI 0 0 17");
            // The enemy stands 7 m from the point, which blocks it; once dead, the enemy no longer
            // counts.
            Assert.False(Fx.PassesCommonRules(V(0, 0, 10), Me, false));
            Do("set e isEnemyDead true");
            Assert.True(Fx.PassesCommonRules(V(0, 0, 10), Me, false));
        }

        [Fact]
        public void NodePointPicksOnlyANodeThatPassesAndSnapsIt()
        {
            // Only the node at (0, 0.5, -12) passes, being 12 m off and hidden by the wall. (0, 0,
            // 12) is visible, (0, 0, 3) too near and (0, 0, 30) too far.
            Do("wall w 0 1 -6 8 4 0.5\nnode 0 0.5 -12\nnode 0 0 12\nnode 0 0 3\nnode 0 0 30");
            var q = new Fx.Query { MinDist = 8f, MaxDist = 18f, Hidden = true, SightHeight = 0.3f };
            for (int i = 0; i < 20; i++)
            {
                Assert.True(Fx.TryNodePoint(Me, Cam, q, out Vector3 p));
                // The picked node is snapped down onto the NavMesh floor, so its y of 0.5 comes
                // back as 0.
                Assert.Equal(V(0, 0, -12), p);
            }
            q.MinDist = 40f; q.MaxDist = 50f;
            Assert.False(Fx.TryNodePoint(Me, Cam, q, out _));
            // No node lies 40–50 m away, and without a camera no node is picked at all.
            Assert.False(Fx.TryNodePoint(Me, null, new Fx.Query { MaxDist = 50f }, out _));
            // off the NavMesh nothing snaps
            NavMesh.RemoveAllAreas();
            Assert.False(Fx.TryNodePoint(Me, Cam, new Fx.Query { MaxDist = 50f }, out _));
        }

        [Fact]
        public void AroundFindsPointsInTheBearingAndRangeOnTheNavMesh()
        {
            for (int i = 0; i < 20; i++)
            {
                // Bearings of 120–240° from the view direction put the point behind the player,
                // 4–8 m off; the asserts leave some slack in both distance and angle.
                Assert.True(Fx.TryAround(Me, Cam, 120f, 240f, 4f, 8f, out Vector3 p));
                Assert.InRange(p.magnitude, 3f, 10f);
                Assert.InRange(Vector3.Angle(Vector3.forward, p), 119.9f, 180f);
            }
            // looking straight down there is no flat view: the body's facing (here -z) is used
            Do("face me 180");
            Cam.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            // With the camera pitched 90° down and the body turned 180°, a bearing of -10 to 10°
            // lands at negative z.
            Assert.True(Fx.TryAround(Me, Cam, -10f, 10f, 4f, 8f, out Vector3 ahead));
            Assert.True(ahead.z < -3f);
            NavMesh.RemoveAllAreas();
            Assert.False(Fx.TryAround(Me, Cam, 120f, 240f, 4f, 8f, out _));
        }

        [Fact]
        public void PoolHoldsSixSourcesResetsThemForTheNextUserAndFades()
        {
            // The pool is static and shared across tests, so it is emptied first.
            Fx.DestroyAll();
            var template = new GameObject("template").AddComponent<AudioSource>();
            template.volume = 0.7f; template.spatialBlend = 0.5f; template.maxDistance = 25f;
            template.rolloffMode = AudioRolloffMode.Custom;
            var curve = new AnimationCurve();
            template.SetCustomCurve(AudioSourceCurveType.CustomRolloff, curve);
            var mixer = new GameObject("mixer").AddComponent<AudioSource>();
            mixer.outputAudioMixerGroup = new UnityEngine.Audio.AudioMixerGroup();
            AudioClip clip = AudioClip.Create("c", 44100, 1, 44100, false);

            // Six acquires fill the pool, and a seventh returns null instead of growing it.
            var all = Enumerable.Range(0, 6).Select(_ => Fx.Acquire(Vector3.zero, template, null)).ToList();
            Assert.All(all, Assert.NotNull);
            Assert.Null(Fx.Acquire(Vector3.zero, template, null));
            FakeSource a = all[2];
            // A source copies volume, blend and the custom rolloff curve from its template, and
            // BaseVolume keeps the template's volume.
            Assert.Equal(0.7f, a.BaseVolume);
            Assert.Equal(0.5f, a.Src.spatialBlend);
            Assert.Same(curve, a.Src.GetCustomCurve(AudioSourceCurveType.CustomRolloff));

            // Every setting a user may change is altered, and a fade is left running, to show that
            // Release and Acquire reset them all.
            a.Src.clip = clip; a.Src.loop = true; a.Src.pitch = 0.5f; a.Src.Play(); a.Occ.overridingLowPass = true;
            a.FadeOut(1f);
            Fx.Release(a);
            Assert.False(a.Go.activeSelf);
            FakeSource b = Fx.Acquire(V(1, 2, 3), null, mixer);
            // The released source is the one handed out again, reactivated and moved to the new
            // position.
            Assert.Same(a, b);
            Assert.True(b.Go.activeSelf);
            Assert.Null(b.Src.clip);
            Assert.False(b.Src.loop || b.Fading || b.Occ.overridingLowPass);
            Assert.Equal(1f, b.Src.pitch);
            // no template: fully 3D, audible to 40, on the fallback's mixer group
            Assert.Equal(1f, b.Src.volume);
            Assert.Equal(1f, b.Src.spatialBlend);
            Assert.Equal(40f, b.Src.maxDistance);
            Assert.Same(mixer.outputAudioMixerGroup, b.Src.outputAudioMixerGroup);
            Assert.Equal(V(1, 2, 3), b.Go.transform.position);

            // a fade lowers the volume linearly, then stops the source
            b.Src.clip = clip; b.Src.Play();
            b.FadeOut(1f);
            // The fade runs linearly over 1 s: after 0.25 s the volume is 1 − 0.25 = 0.75, and at
            // 1 s it reaches 0, the source stops and Fading clears.
            Fx.TickPool(0.25f);
            Assert.Equal(0.75f, b.Src.volume, 3);
            Fx.TickPool(0.75f);
            Assert.Equal(0f, b.Src.volume);
            Assert.False(b.Src.isPlaying || b.Fading);
            b.Src.volume = 1f; b.Src.Play();
            // A zero-length fade stops the source at once and leaves its volume as it was.
            b.FadeOut(0f);
            Assert.False(b.Src.isPlaying);
            Assert.Equal(1f, b.Src.volume);

            // destroyed sources drop out and make room
            Fx.DestroyAll();
            FakeSource c = Fx.Acquire(Vector3.zero, template, null);
            Assert.NotSame(a, c);
            Assert.True(c.Go != null);
        }

        [Fact]
        public void DipPlanHasTwoToFourSeparateDipsInsideItsTotal()
        {
            for (int seed = 0; seed < 300; seed++)
            {
                var p = new DipPlan(new System.Random(seed));
                int n = p.Start.Length;
                Assert.InRange(n, 2, 4);
                Assert.InRange(p.Total, 0.3f, 0.6f);
                // Each dip keeps to its own slot of Total / n. For example, Total 0.48 with 3 dips
                // gives slots of 0.16, so dip 1 lies within [0.16, 0.32].
                float slot = p.Total / n;
                for (int i = 0; i < n; i++)
                {
                    Assert.InRange(p.Start[i], i * slot - 1e-5f, p.End[i]);
                    Assert.InRange(p.End[i], p.Start[i], (i + 1) * slot + 1e-5f);
                    Assert.InRange(p.Factor[i], 0.1f, 0.3f);
                    // At returns a dip's factor from its Start up to, but not including, its End,
                    // and 1 outside every dip, including at Total.
                    Assert.Equal(p.Factor[i], p.At((p.Start[i] + p.End[i]) / 2f));
                    Assert.Equal(p.Factor[i], p.At(p.Start[i]));
                    Assert.Equal(1f, p.At(p.End[i]));
                }
                Assert.Equal(1f, p.At(-0.01f));
                Assert.Equal(1f, p.At(p.Total));
            }
        }

        [Fact]
        public void StaticNoiseIsSeededNormalisedAndFadedAtBothEnds()
        {
            // The arguments are sample rate, seconds and seed, so 48000 × 0.5 gives 24000 samples,
            // and the same seed gives the same samples.
            float[] a = StaticNoise.Generate(48000, 0.5f, 81);
            Assert.Equal(24000, a.Length);
            Assert.Equal(a, StaticNoise.Generate(48000, 0.5f, 81));
            Assert.NotEqual(a, StaticNoise.Generate(48000, 0.5f, 82));
            // The samples are normalised so the peak lies at or just under 0.5, and both end
            // samples are exactly 0.
            Assert.InRange(a.Max(Math.Abs), 0.45f, 0.5f + 1e-6f);
            Assert.Equal(0f, a[0]);
            Assert.Equal(0f, a[a.Length - 1]);
            // 15 ms fades: small at their start, full strength after
            Assert.True(a.Take(72).Max(Math.Abs) < 0.1f * a.Max(Math.Abs));
            Assert.InRange(a.Average(), -0.01f, 0.01f);
            // A zero duration still yields one sample, and that sample must not be NaN.
            float[] one = StaticNoise.Generate(48000, 0f, 1);
            Assert.Single(one);
            Assert.False(float.IsNaN(one[0]));

            // StaticClip is built once and then cached; the clip is 1.6 s long and flagged so that
            // unloading unused assets keeps it.
            AudioClip clip = Fx.StaticClip();
            Assert.Same(clip, Fx.StaticClip());
            Assert.Equal(1.6f, clip.length, 3);
            Assert.Equal(HideFlags.DontUnloadUnusedAsset, clip.hideFlags);
        }

        /// <summary>
        /// Builds an animator carrying the given parameters for CanFlicker to inspect.
        /// </summary>
        private static Animator Light(params (string name, AnimatorControllerParameterType type)[] ps)
        {
            var an = new GameObject("light").AddComponent<Animator>();
            foreach (var p in ps) an.AddParameter(p.name, p.type);
            return an;
        }

        [Fact]
        public void CanFlickerWantsAFlickerTriggerAndTheOnBoolWhenThereIsOne()
        {
            const AnimatorControllerParameterType Trigger = AnimatorControllerParameterType.Trigger, Bool = AnimatorControllerParameterType.Bool;
            // A light can flicker only with a Flicker trigger; a Flicker bool does not count.
            Assert.False(LevelCache.CanFlicker(Light(("on", Bool))));
            Assert.False(LevelCache.CanFlicker(Light(("Flicker", Bool))));
            Assert.True(LevelCache.CanFlicker(Light(("Flicker", Trigger))));
            Animator both = Light(("Flicker", Trigger), ("on", Bool));
            // When an "on" bool exists, it must also be true.
            Assert.False(LevelCache.CanFlicker(both));
            both.SetBool("on", true);
            Assert.True(LevelCache.CanFlicker(both));
            // the parameters are read once per animator until the cache is cleared
            Animator late = Light();
            Assert.False(LevelCache.CanFlicker(late));
            late.AddParameter("Flicker", Trigger);
            Assert.False(LevelCache.CanFlicker(late));
            LevelCache.Clear();
            Assert.True(LevelCache.CanFlicker(late));
        }

        [Fact]
        public void LevelCacheWaitsForTheDungeonAndKeepsScrapWithDropSoundsOutsideTheShip()
        {
            // The scene holds two doors (one locked), scrap on the floor and in the ship, a
            // breaker, and a key with a drop sound carried by me.
            Do("door d1 0 0 10\ndoor d2 0 0 -10 locked\nscrap bolt 5 0 5\nscrap cup 6 0 6 ship\nbreaker on\ncarry me key drop");
            Do("set rm dungeonCompletedGenerating false");
            LevelCache.TryBuild();
            // TryBuild does nothing while the dungeon is still generating, so it has to be called
            // again once generation completes.
            Assert.False(LevelCache.Built);
            Do("set rm dungeonCompletedGenerating true");
            LevelCache.TryBuild();
            Assert.True(LevelCache.Built);
            // Locked doors are cached too. Only the bolt counts as scrap with a drop sound: the
            // cup lies in the ship and the carried key is not in the list.
            Assert.Equal(2, LevelCache.Doors.Count);
            Assert.Equal("bolt", Assert.Single(LevelCache.ScrapWithDrop).name);
            Assert.NotNull(LevelCache.Breaker);
            Assert.False(LevelCache.IsHaunted(LevelCache.Doors[0]));
        }
    }
}
