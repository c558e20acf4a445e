using System;
using System.Collections.Generic;
using UnityEngine;

namespace Isolation
{
    // Brief flicker of up to 6 powered lights within 12 m of the player, using
    // the Flicker trigger on the lights' own animators.
    sealed class LightFlickerEffect : Effect
    {
        private readonly List<Animator> _anims = new List<Animator>();
        private readonly List<float> _at = new List<float>();
        private static readonly int FlickerHash = Animator.StringToHash("Flicker");

        // False once the round's power is off for good or the breaker box is
        // switched off.
        internal static bool PowerOn()
        {
            var rm = RoundManager.Instance;
            if (rm == null || rm.powerOffPermanently) return false;
            var box = LevelCache.Breaker; // null on levels without a switch box
            return box == null || box.isPowerOn;
        }

        private static void Collect(Vector3 lp, List<Animator> into)
        {
            into.Clear();
            var rm = RoundManager.Instance;
            if (rm == null || rm.allPoweredLightsAnimators == null) return;
            foreach (var a in rm.allPoweredLightsAnimators)
            {
                if (a == null || !a.isActiveAndEnabled) continue;
                // Compares squared distances: 144 is 12 m squared.
                if ((a.transform.position - lp).sqrMagnitude > 12f * 12f) continue;
                if (!LevelCache.CanFlicker(a)) continue;
                into.Add(a);
            }
        }

        public override string Precheck(Ctx c)
        {
            if (!PowerOn()) return "power off"; // no dip FX when the game already killed power
            // Start collects again, since the player may have moved after Precheck.
            Collect(c.Local.transform.position, _anims);
            return _anims.Count > 0 ? "" : "no lights nearby";
        }

        public override string Start(Ctx c)
        {
            C = c;
            if (!PowerOn()) return "power off"; // no dip FX when the game already killed power
            Collect(c.Local.transform.position, _anims);
            if (_anims.Count == 0) return "no lights nearby";
            // Keep up to 6 of them at random, each with its own slight delay.
            while (_anims.Count > 6) _anims.RemoveAt(Fx.Rng.Next(_anims.Count));
            _at.Clear();
            // Each light gets its own delay of 0-0.15 s.
            foreach (var a in _anims) _at.Add(Fx.R(0f, 0.15f));
            return "";
        }

        public override void Frame(float dt)
        {
            T += dt;
            for (int i = 0; i < _anims.Count; i++)
            {
                // -1 marks a light as fired, so each light is triggered at most once.
                if (_at[i] < 0f || T < _at[i]) continue;
                _at[i] = -1f;
                if (_anims[i] != null && _anims[i].isActiveAndEnabled) _anims[i].SetTrigger(FlickerHash);
            }
            // Fixed 1.5 s lifetime, whatever the animators do.
            if (T >= 1.5f) Done = true;
        }

        public override void Stop(float fade)
        {
            // Marks every light as fired, so no pending flicker starts after Stop.
            for (int i = 0; i < _at.Count; i++) _at[i] = -1f;
            Done = true;
        }

        public override void Cleanup()
        {
            _anims.Clear();
            _at.Clear();
        }
    }
}
