using GameNetcodeStuff;
using UnityEngine;

namespace Isolation
{
    // Drop-in flashlight stutter: brief full/dim/full intensity steps on the
    // player's held, switched-on flashlight - the classic interference blip.
    sealed class FlashlightStutterEffect : Effect
    {
        private FlashlightItem _f;
        private Light _bulb;
        private Light _glow;
        private float _bulbI;
        private float _glowI;
        private DipPlan _plan;

        // The player's active, interference-free flashlight, else null.
        internal static FlashlightItem Held(PlayerControllerB p)
        {
            var f = p != null ? p.currentlyHeldObjectServer as FlashlightItem : null;
            if (f == null || !f.isBeingUsed || f.flashlightBulb == null || !f.flashlightBulb.enabled) return null;
            // Interference suppresses the real bulb's intensity - don't stack with
            // the game's own stutter.
            if (f.flashlightInterferenceLevel != 0 || FlashlightItem.globalFlashlightInterferenceLevel != 0) return null;
            return f;
        }

        public override string Precheck(Ctx c) => Held(c.Local) != null ? "" : "no switched-on flashlight in hand";

        public override string Start(Ctx c)
        {
            C = c;
            _f = Held(c.Local);
            if (_f == null) return "no switched-on flashlight in hand";
            _bulb = _f.flashlightBulb;
            _glow = _f.flashlightBulbGlow;
            // Base intensities are taken before any dip. Every exit path must go through Restore
            // to write them back.
            _bulbI = _bulb.intensity;
            _glowI = _glow != null ? _glow.intensity : 0f;
            _plan = new DipPlan(Fx.Rng);
            if (_f.flashlightAudio != null && _f.flashlightFlicker != null)
                _f.flashlightAudio.PlayOneShot(_f.flashlightFlicker);
            return "";
        }

        public override void Frame(float dt)
        {
            T += dt;
            // Held returning null or another item covers a switch, drop, turn-off or new
            // interference. Each of these restores the bulb and ends.
            if (_f == null || Held(C.Local) != _f) { Restore(); Done = true; return; }
            if (T >= _plan.Total) { Restore(); Done = true; }
        }

        // After the flashlight's own Update set the intensity for this frame, so
        // ours wins.
        public override void LateFrame()
        {
            if (Done || _bulb == null || _plan == null) return;
            float m = _plan.At(T);
            _bulb.intensity = _bulbI * m;
            if (_glow != null) _glow.intensity = _glowI * m;
        }

        private void Restore()
        {
            if (_bulb != null) _bulb.intensity = _bulbI;
            if (_glow != null) _glow.intensity = _glowI;
            // Clearing the lights makes a second Restore a no-op and stops LateFrame writing.
            _bulb = null; _glow = null;
        }

        public override void Stop(float fade)
        {
            Restore();
            Done = true;
        }

        public override void Cleanup() => Restore();
    }
}
