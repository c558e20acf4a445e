/*
 * Fakes a walkie-talkie receiving a short burst of static. Start finds a switched-on walkie,
 * creates a source copied from the walkie's audio, and plays a start clip. Frame keeps the source
 * at the walkie or the player's chest. It calls Stop if the walkie is switched off or a real
 * transmission begins, and moves to the next phase each time T passes _phaseEnd. Phase 0 changes
 * to looping static, phase 1 changes to the stop clip, and the last phase releases the source.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace Isolation
{
    // Walkie-talkie tuning in: true start sound, then a burst of static of
    // random length, then a true stop sound.
    sealed class WalkieStaticEffect : Effect
    {
        private WalkieTalkie _w;
        private FakeSource _s;
        private int _phase; // 0 start, 1 static, 2 stop
        private float _phaseEnd;
        private float _stopLen;

        // On = in the inventory, switched on, and with battery left (or none inserted).
        internal static WalkieTalkie FindOnWalkie(PlayerControllerB p)
        {
            if (p == null || p.ItemSlots == null) return null;
            foreach (var it in p.ItemSlots)
            {
                if (!(it is WalkieTalkie w) || w == null || !w.isBeingUsed) continue;
                // A walkie with no inserted battery still counts as on. One with a battery is
                // skipped when that battery is empty or has no charge.
                if (w.insertedBattery != null && (w.insertedBattery.empty ||
                    w.insertedBattery.charge <= 0f)) continue;
                return w;
            }
            return null;
        }

        // Is someone really talking into a walkie right now?
        internal static bool RealTransmission()
        {
            var list = WalkieTalkie.allWalkieTalkies;
            if (list == null) return false;
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null && list[i].clientIsHoldingAndSpeakingIntoThis) return true;
            return false;
        }

        public override string Precheck(Ctx c)
        {
            if (FindOnWalkie(c.Local) == null) return "no switched-on walkie";
            // A real transmission makes Precheck return a reason, so the effect does not start
            // while someone is talking.
            return RealTransmission() ? "real transmission" : "";
        }

        public override string Start(Ctx c)
        {
            C = c;
            _w = FindOnWalkie(c.Local);
            if (_w == null) return "no switched-on walkie";
            if (RealTransmission()) return "real transmission";
            _s = Fx.Acquire(Pos(), _w.thisAudio, c.MixerFallback);
            if (_s == null) return "no audio source";

            var start = Pick(_w.startTransmissionSFX);
            if (start != null) _s.Src.PlayOneShot(start, 1f);
            _phase = 0;
            // The start phase is capped at 0.6 s. A 0.9 s start clip is cut into by the static at
            // 0.6 s, and when there is no start clip the static begins after 0.05 s.
            _phaseEnd = start != null ? Mathf.Min(start.length, 0.6f) : 0.05f;
            return "";
        }

        private static AudioClip Pick(AudioClip[] a)
        {
            return a != null && a.Length > 0 ? a[Fx.Rng.Next(a.Length)] : null;
        }

        private Vector3 Pos()
        {
            // At the walkie when it's held in hand, else at the player's chest.
            if (_w != null && _w.isHeld && !_w.isPocketed) return _w.transform.position;
            return C.Local.transform.position + Vector3.up * 1.2f;
        }

        public override void Frame(float dt)
        {
            T += dt;
            if (_s == null || _s.Go == null) { Cleanup(); Done = true; return; }
            _s.Go.transform.position = Pos();

            // Bail early if the walkie was turned off or someone really transmits.
            if (_phase < 2 && (_w == null || !_w.isBeingUsed || RealTransmission()))
                Stop(0.1f);

            if (T < _phaseEnd) return;
            switch (_phase)
            {
                case 0:
                    _s.Src.clip = Fx.StaticClip();
                    _s.Src.loop = true;
                    _s.Src.volume = _s.BaseVolume * 0.55f;
                    _s.Src.Play();
                    // The playback time is set after Play, so each burst starts at a random offset
                    // of up to 0.3 s into the static loop.
                    _s.Src.time = Fx.R(0f, 0.3f);
                    _phase = 1;
                    _phaseEnd = T + Fx.R(0.6f, 1.4f);
                    break;
                case 1:
                    _s.Src.Stop();
                    _s.Src.loop = false;
                    _s.Src.clip = null;
                    // The loop is turned off, the clip cleared and the base volume restored, so
                    // the stop clip plays alone at full level.
                    _s.Src.volume = _s.BaseVolume;
                    var stop = Pick(_w != null ? _w.stopTransmissionSFX : null);
                    if (stop != null) _s.Src.PlayOneShot(stop, 1f);
                    _phase = 2;
                    _stopLen = stop != null ? stop.length : 0f;
                    // The last phase lasts the stop clip's length plus 0.1 s. Without a stop clip
                    // the source is released 0.1 s later.
                    _phaseEnd = T + _stopLen + 0.1f;
                    break;
                default:
                    Cleanup();
                    Done = true;
                    break;
            }
        }

        public override void Stop(float fade)
        {
            if (_s == null) { Done = true; return; }
            _s.FadeOut(fade);
            // Moving straight to phase 2 means a pending static burst or stop clip never plays.
            // The source is released on the first Frame after the fade plus 0.05 s.
            _phase = 2;
            _phaseEnd = T + fade + 0.05f;
        }

        public override void Cleanup()
        {
            Fx.Release(_s);
            _s = null;
        }
    }
}
