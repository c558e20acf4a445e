/*
 * Shows a teammate's name tag floating in the player's peripheral view. Start looks for a visible
 * node 15–25 m away and 35–60° off the view direction, builds the tag with its Fader, and starts
 * it fully transparent. Each Frame turns the tag toward the camera and sets its alpha for the
 * fade-in, hold or fade-out stage, or for the quick dissolve once it is triggered. Stop only
 * starts that dissolve, and Cleanup destroys the tag object.
 */
using UnityEngine;

namespace Isolation
{
    // A teammate's name tag at head height seen at the edge of vision.
    // Duration 0.2 s in, 0.8-1.5 s hold, 0.4 s fade; dissolves if the player
    // looks straight at it or gets within 10 m.
    sealed class NameTagEffect : Effect
    {
        private GameObject _tag;
        private Visuals.Fader _fade;
        private float _hold;
        private float _outAt;
        private bool _vanishing;

        public override string Precheck(Ctx c) =>
            c.Copy != null ? "" : "no teammate to copy";

        public override string Start(Ctx c)
        {
            C = c;
            float head = Visuals.HeadHeight(c.Copy);
            var q = new Fx.Query { MinDist = 15f, MaxDist = 25f, MinAngle = 35f, MaxAngle = 60f, Visible = true, SightHeight = head };
            if (!Fx.TryNodePoint(c.Local, c.Cam, q, out Vector3 p)) return "no visible spot";
            _tag = Visuals.BuildNameTag(c.Copy, out _fade);
            if (_tag == null) return "couldn't build name tag";
            _tag.transform.position = p + Vector3.up * head;
            _fade.Set(0f);
            _hold = Fx.R(0.8f, 1.5f);
            // The fade-out starts at 0.2 s plus the hold. With a 1.0 s hold it begins at T = 1.2
            // and reaches zero at 1.6.
            _outAt = 0.2f + _hold;
            Face();
            return "";
        }

        private void Face()
        {
            if (_tag == null || C.Cam == null) return;
            var view = _tag.transform.position - C.Cam.transform.position;
            // When the camera is almost on the tag's position, the rotation is left alone so that
            // LookRotation is never given a near-zero vector.
            if (view.sqrMagnitude > 0.001f) _tag.transform.rotation = Quaternion.LookRotation(view);
        }

        public override void Frame(float dt)
        {
            T += dt;
            if (_tag == null) { Done = true; return; }
            Face();
            var p = _tag.transform.position;

            // Vanish the moment the player looks right at it or gets close.
            if (!_vanishing)
            {
                bool look = Fx.AngleFromView(C.Cam, p) <= 15f;
                bool near = Vector3.Distance(C.Cam.transform.position, p) <= 10f;
                if (look || near)
                {
                    _vanishing = true;
                    // Moving _outAt to the current time makes the completion check below pass as
                    // soon as alpha reaches zero.
                    _outAt = T;
                    _hold = -1f;
                }
            }

            float a;
            // Alpha drops by 10 per second from its current value. At dt = 0.02 it loses 0.2 per
            // frame, so a fully shown tag is gone in five frames.
            if (_vanishing) a = Mathf.Clamp01(_fade.Alpha - dt / 0.1f); // quick dissolve
            else if (T < 0.2f) a = T / 0.2f;
            else if (T < _outAt) a = 1f;
            else a = Mathf.Clamp01(1f - (T - _outAt) / 0.4f);
            _fade.Set(a);
            if ((_vanishing || T >= _outAt) && a <= 0f) { Cleanup(); Done = true; }
        }

        // Dissolves out rather than vanishing instantly.
        public override void Stop(float fade)
        {
            if (_tag == null) { Done = true; return; }
            // The fade length is ignored. Frame runs the 0.1 s dissolve and destroys the tag when
            // alpha reaches zero.
            _vanishing = true;
        }

        public override void Cleanup()
        {
            if (_tag != null) Object.Destroy(_tag);
            _tag = null;
        }
    }
}
