using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.AI;

namespace Isolation
{
    // Fake teammate footsteps near the player:
    //   Behind  - starts 4-8 m behind the player and closes in.
    //   Ahead   - starts at a hidden spot 10-16 m ahead and walks away along a
    //             NavMesh path toward a farther AI node.
    abstract class FootstepsBase : Effect
    {
        protected FakeSource S;
        protected Vector3 Pos;
        protected int StepsLeft;
        private int _prevClip = -1;
        protected float NextStepAt;
        protected float Volume;
        protected bool Sprint;
        private float _tailUntil;
        protected bool Ending;

        // Fills `Pos` with the next step position; false = stop early.
        protected abstract bool Advance();

        public override string Precheck(Ctx c)
        {
            if (c.Copy == null || c.Copy.movementAudio == null) return "no teammate to copy";
            var s = StartOfRound.Instance;
            if (s == null || s.footstepSurfaces == null || s.footstepSurfaces.Length == 0) return "no footstep sounds";
            return "";
        }

        protected bool Begin(Vector3 p)
        {
            Pos = p;
            S = Fx.Acquire(p, C.Copy.movementAudio, C.MixerFallback);
            if (S == null) return false;
            // Zero makes the first step play on the first Frame after Begin.
            NextStepAt = 0f;
            return true;
        }

        protected void Step()
        {
            var s = StartOfRound.Instance;
            int local = C.Local != null ? C.Local.currentFootstepSurfaceIndex : 0;
            int idx = Fx.SurfaceIndexAt(Pos, local);
            // An unknown or out-of-range surface falls back to surface 0 rather than failing the
            // step.
            if (idx < 0 || idx >= s.footstepSurfaces.Length) idx = 0;
            var clips = s.footstepSurfaces[idx].clips;
            if (clips == null || clips.Length == 0) return;
            int pick = Fx.Rng.Next(clips.Length);
            // Never the same clip twice in a row. With a single clip, (0 + 1) % 1 is 0, so that
            // clip repeats anyway.
            if (pick == _prevClip) pick = (pick + 1) % clips.Length;
            _prevClip = pick;
            S.Go.transform.position = Pos + Vector3.up * 0.1f;
            S.Src.pitch = Fx.R(0.93f, 1.07f);
            S.Src.PlayOneShot(clips[pick], Volume);
            // The effect is not released until this time, so the last step's clip plays to its end
            // plus 0.1 s instead of being cut off.
            _tailUntil = T + clips[pick].length + 0.1f;
        }

        public override void Frame(float dt)
        {
            T += dt;
            // The source can disappear from outside; the effect then ends at once.
            if (S == null || S.Go == null) { Cleanup(); Done = true; return; }

            if (!Ending && ShouldStopNow()) Ending = true;

            if (!Ending && T >= NextStepAt)
            {
                if (StepsLeft <= 0)
                {
                    Ending = true;
                }
                else
                {
                    Step();
                    StepsLeft--;
                    NextStepAt = T + (Sprint ? 0.3f : Fx.R(0.45f, 0.55f));
                    // Advance runs only while steps remain, so the trail never moves past the last
                    // step played.
                    if (StepsLeft > 0 && !Advance()) Ending = true;
                }
            }

            // Release waits for both the clip tail and any fade in progress.
            if (Ending && T >= _tailUntil && !S.Fading) { Cleanup(); Done = true; }
        }

        protected virtual bool ShouldStopNow() => false;

        public override void Stop(float fade)
        {
            Ending = true;
            S?.FadeOut(fade);
            // A fade can only bring the end forward, never push it past T + fade.
            _tailUntil = Mathf.Min(_tailUntil, T + fade);
        }

        public override void Cleanup()
        {
            Fx.Release(S);
            S = null;
        }
    }

    // Walks toward the player from behind, holding back at about 3.5 m.
    sealed class FootstepsBehindEffect : FootstepsBase
    {
        private Vector3 _lastPlayer;

        public override string Start(Ctx c)
        {
            C = c;
            if (!Fx.TryAround(c.Local, c.Cam, 120f, 240f, 4f, 8f, out Vector3 p))
                return "no spot behind";
            if (!Begin(p)) return "no audio source";
            // 3-7 steps; a sprint in 1 of 4 runs, louder and with 0.3 s step spacing.
            StepsLeft = 3 + Fx.Rng.Next(5);
            Sprint = Fx.Rng.Next(4) == 0;
            Volume = Sprint ? 0.9f : 0.6f;
            _lastPlayer = c.Local.transform.position;
            return "";
        }

        protected override bool Advance()
        {
            var local = C.Local.transform.position;
            var toward = local - Pos;
            toward.y = 0f;
            // Each step closes 0.5 m until within 3.5 m, then it treads in place. Example: 6 m
            // away, it holds from the fifth step on.
            if (toward.magnitude > 3.5f) Pos += toward.normalized * 0.5f;
            // Keep the whole trail on nav mesh - never a step into a wall.
            if (Fx.Snap(Pos, out Vector3 nav)) Pos = nav;
            return true;
        }

        protected override bool ShouldStopNow()
        {
            var local = C.Local.transform.position;
            float dt = Time.deltaTime;
            // Player velocity from this frame's movement. It is zero when dt is 0, so a paused
            // frame never trips the check.
            var vel = dt > 0f ? (local - _lastPlayer) / dt : Vector3.zero;
            _lastPlayer = local;

            // Turned around to face it - the illusion is blown.
            if (Fx.AngleFromView(C.Cam, Pos + Vector3.up) <= 70f) return true;
            // Player is running toward it - close enough already.
            var to = Pos - local;
            to.y = 0f; vel.y = 0f;
            // Dot > 1 means the player moves toward the source at over 1 m/s.
            return to.sqrMagnitude > 0.01f && Vector3.Dot(vel, to.normalized) > 1.0f;
        }
    }

    // Starts at a hidden spot ahead and walks away along a NavMesh path to a farther AI node.
    sealed class FootstepsAheadEffect : FootstepsBase
    {
        private readonly System.Collections.Generic.List<Vector3> _path = new System.Collections.Generic.List<Vector3>();
        private int _seg;

        public override string Start(Ctx c)
        {
            C = c;
            var q = new Fx.Query { MinDist = 10f, MaxDist = 16f, MinAngle = 0f, MaxAngle = 50f, Hidden = true, SightHeight = 1f };
            if (!Fx.TryNodePoint(c.Local, c.Cam, q, out Vector3 start)) return "no hidden spot ahead";
            if (!BuildPath(c, start)) return "no path away";
            if (!Begin(start)) return "no audio source";
            // Always a 4-6 step sprint away.
            StepsLeft = 4 + Fx.Rng.Next(3);
            Sprint = true;
            Volume = 0.9f;
            return "";
        }

        // Picks a random inside AI node 8-35 m from the start that lies farther
        // from the player than the start, and builds a NavMesh path to it - so the
        // steps never walk into a wall.
        private bool BuildPath(Ctx c, Vector3 start)
        {
            _path.Clear(); _seg = 0;
            var rm = RoundManager.Instance;
            if (rm == null || rm.insideAINodes == null) return false;
            var local = c.Local.transform.position;
            float startD = Vector3.Distance(local, start);
            var path = new NavMeshPath();
            for (int tries = 0; tries < 12; tries++)
            {
                var node = rm.insideAINodes[Fx.Rng.Next(rm.insideAINodes.Length)];
                if (node == null) continue;
                var target = node.transform.position;
                float dist = Vector3.Distance(target, start);
                if (dist < 8f || dist > 35f) continue;
                // The target must be at least 3 m farther from the player than the start. Example:
                // start 12 m away, target 15 m or more.
                if (Vector3.Distance(target, local) < startD + 3f) continue; // must lead away from the player
                if (!Fx.Snap(target, out Vector3 tgtNav)) continue;
                if (!NavMesh.CalculatePath(start, tgtNav, NavMesh.AllAreas, path)) continue;
                // A partial path is still used; only an invalid one is rejected.
                if (path.status == NavMeshPathStatus.PathInvalid) continue;
                if (path.corners == null || path.corners.Length < 2) continue;
                _path.AddRange(path.corners);
                return true;
            }
            return false;
        }

        protected override bool Advance()
        {
            // Each step covers 1.7 m of path, crossing corners as needed. Example: corners 1 m
            // then 2 m ahead, it ends 0.7 m past the first.
            float budget = 1.7f;
            while (budget > 0f && _seg < _path.Count - 1)
            {
                Vector3 a = Pos, b = _path[_seg + 1];
                float d = Vector3.Distance(a, b);
                if (d <= budget)
                {
                    Pos = b;
                    budget -= d;
                    _seg++;
                }
                else
                {
                    Pos = a + (b - a) * (budget / d);
                    budget = 0f;
                }
            }
            // False only once the path end is reached with budget left. A step landing exactly on
            // the end still returns true, and the next Advance returns false.
            return budget <= 0f || _seg < _path.Count - 1;
        }

        // Once the player is within ~6 m, stop.
        protected override bool ShouldStopNow() =>
            (C.Local.transform.position - Pos).sqrMagnitude < 36f;
    }
}
