/*
 * Briefly shows a copy of a teammate, built from a pose bake, at a visible spot 14 to 30 units
 * away and 30 to 55 degrees off the crosshair. It faces the camera with up to 30 degrees of random
 * twist and can carry a floating name tag. Frame removes it once its random 0.4 to 1 second life
 * ends. It is also removed if the player looks within 12 degrees of it, comes within 10 units, or
 * loses sight of it.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace Isolation;

/// <summary>
/// A short-lived copy of a teammate's pose and mesh, placed for a moment at a hidden distant spot, then dissolved.
/// </summary>
internal sealed class SilhouetteEffect : Effect
{
    private GameObject _body;
    private GameObject _tag;
    private Visuals.Fader _tagFade;
    private float _visible;
    /// <summary>
    /// Raised 1.2 units to match the query's SightHeight, so the removal checks test the same point
    /// placement did.
    /// </summary>
    private Vector3 _chest; // the spot we keep a check on
    public override string Precheck(Ctx c) => c.Copy != null ? "" : "no teammate to copy";

    public override string Start(Ctx c)
    {
        C = c;
        var bake = Visuals.GetBake(c.Copy);
        if (bake == null) return "no usable pose to copy";
        var q = new Fx.Query { MinDist = 14f, MaxDist = 30f, MinAngle = 30f, MaxAngle = 55f, Visible = true, SightHeight = 1.2f };
        if (!Fx.TryNodePoint(c.Local, c.Cam, q, out var spot)) return "no visible spot";
        var dir = c.Cam.transform.position - spot;
        dir.y = 0f;
        // If the camera is straight above the spot, the flattened direction is empty and identity
        // is used.
        var rot = dir.sqrMagnitude > 0.01f ? Quaternion.LookRotation(dir) * Quaternion.Euler(0f, Fx.R(-30f, 30f), 0f) : Quaternion.identity;
        _body = Visuals.BuildSilhouette(bake, spot, rot);
        if (_body == null) return "couldn't build silhouette";
        _chest = spot + Vector3.up * 1.2f;
        if (Cfg.SilhouetteNameTag.Value)
        {
            _tag = Visuals.BuildNameTag(c.Copy, out _tagFade);
            if (_tag != null) { _tag.transform.position = spot + Vector3.up * Visuals.HeadHeight(c.Copy); _tagFade.Set(1f); }
        }
        _visible = Fx.R(0.4f, 1f);
        return "";
    }

    public override void Frame(float dt)
    {
        T += dt;
        if (_body == null) { Cleanup(); Done = true; return; }
        if (_tag != null)
        {
            var tv = _tag.transform.position - C.Cam.transform.position;
            // Turned each frame to point along the camera-to-tag direction.
            if (tv.sqrMagnitude > 0.001f) _tag.transform.rotation = Quaternion.LookRotation(tv);
        }
        var camPos = C.Cam.transform.position;
        if (T >= _visible || Fx.AngleFromView(C.Cam, _chest) <= 12f || Vector3.Distance(camPos, _chest) <= 10f
            || !Fx.Clear(camPos, _chest))
        {
            Cleanup(); Done = true;
        }
    }

    /// <summary>
    /// The fade length is ignored; both objects go at once.
    /// </summary>
    public override void Stop(float fade) { Cleanup(); Done = true; }

    public override void Cleanup()
    {
        if (_body != null) UnityEngine.Object.Destroy(_body);
        if (_tag != null) UnityEngine.Object.Destroy(_tag);
        _body = null; _tag = null;
    }
}
