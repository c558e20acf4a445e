/*
 * Gives effects shared tools for placing and playing fake sounds and sights around the local
 * player. It keeps a capped pool of standalone 3D AudioSources and a generated static clip that is
 * built once and cached. Acquire hands out a pooled source that has been reset and set up from a
 * template by CopySource. FadeOut starts a fade, which TickPool moves forward each frame, Release
 * hands the source back, and DestroyAll tears the pool down. Spots are chosen by TryNodePoint or
 * TryAround, moved onto the NavMesh by Snap, and then filtered by Check or PassesCommonRules.
 * Those filters use line casts on the round's collider mask and distance and bearing tests against
 * other players and enemies.
 */
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;

namespace Isolation;

/// <summary>
/// One pooled emitter: its GameObject, the AudioSource and OccludeAudio on it, whether Acquire has
/// handed it out, and a linear fade that Tick drives.
/// </summary>
internal sealed class FakeSource
{
    public GameObject Go;
    public AudioSource Src;
    public OccludeAudio Occ;
    public bool InUse;
    /// <summary>
    /// Acquire sets this to the volume copied from the template, before any caller changes
    /// Src.volume.
    /// </summary>
    public float BaseVolume = 1f;
    private float _fadeFrom;
    private float _fadeLeft;
    private float _fadeTotal;
    /// <summary>
    /// True from FadeOut until Tick counts _fadeLeft down through zero or ClearFade zeroes it.
    /// </summary>
    public bool Fading => _fadeLeft > 0f;

    public void FadeOut(float seconds)
    {
        if (Src == null) return;
        // A zero or negative duration stops the sound at once, so Tick never divides by a zero
        // _fadeTotal.
        if (seconds <= 0f) { Src.Stop(); return; }
        // The fade scales from the volume at this moment, so a source at 0.5 fades from 0.5 to 0.
        _fadeFrom = Src.volume;
        _fadeTotal = seconds;
        _fadeLeft = seconds;
    }

    public void Tick(float dt)
    {
        if (_fadeLeft <= 0f || Src == null) return;
        _fadeLeft -= dt;
        // Example: a 2 second fade from 0.8 is at 0.8 × 1.5 / 2 = 0.6 after 0.5 s. The tick that
        // takes _fadeLeft to zero sets volume to 0 and stops, but the source stays InUse until
        // Release.
        if (_fadeLeft <= 0f) { Src.volume = 0f; Src.Stop(); }
        else Src.volume = _fadeFrom * (_fadeLeft / _fadeTotal);
    }

    /// <summary>
    /// Cancels a fade without touching the volume; Acquire and Release both call it so a reused
    /// source doesn't keep fading.
    /// </summary>
    public void ClearFade() => _fadeLeft = 0f;
}

/// <summary>Shared geometry, pool and spot-checks.</summary>
internal static class Fx
{
    /// <summary>
    /// One generator shared by R, TryNodePoint and TryAround.
    /// </summary>
    internal static readonly System.Random Rng = new System.Random();
    private static readonly List<FakeSource> Pool = new List<FakeSource>();
    /// <summary>
    /// When all PoolMax sources are in use, Acquire returns null instead of growing the pool.
    /// </summary>
    private const int PoolMax = 6;

    /// <summary>
    /// Uniform float from a towards b; for example R(0.4, 1) with a draw of 0.5 gives 0.7.
    /// </summary>
    public static float R(float a, float b) => a + (b - a) * (float)Rng.NextDouble();

    // Pool of standalone 3D sources

    public static FakeSource Acquire(Vector3 pos, AudioSource template, AudioSource mixerFallback)
    {
        // Takes the first free pooled source, or makes a new one while there is room. It clears
        // the clip, loop, pitch, time, fade and occlusion overrides so nothing from the last use
        // carries over, then copies the template's settings.
        FakeSource fs = null;
        for (int i = 0; i < Pool.Count; i++)
        {
            // Entries whose GameObject Unity has destroyed are dropped, and i steps back so the
            // next entry isn't skipped.
            if (Pool[i].Go == null) { Pool.RemoveAt(i); i--; continue; }
            if (!Pool[i].InUse) { fs = Pool[i]; break; }
        }
        if (fs == null)
        {
            if (Pool.Count >= PoolMax) return null;
            fs = new FakeSource();
            fs.Go = new GameObject("IsolationFx");
            fs.Src = fs.Go.AddComponent<AudioSource>();
            // Off so that SetActive(true) in Acquire doesn't start a clip by itself.
            fs.Src.playOnAwake = false;
            fs.Occ = fs.Go.AddComponent<OccludeAudio>();
            Pool.Add(fs);
        }
        fs.InUse = true;
        fs.ClearFade();
        fs.Go.transform.position = pos;
        fs.Go.SetActive(true);
        // Stopped and rewound so a reused source always starts from silence at time 0.
        fs.Src.Stop();
        fs.Src.clip = null;
        fs.Src.loop = false;
        fs.Src.pitch = 1f;
        fs.Src.time = 0f;
        if (fs.Occ != null) { fs.Occ.overridingLowPass = false; fs.Occ.useReverb = false; }
        CopySource(template, fs.Src, mixerFallback);
        // Read after CopySource, so this is the template's volume, or 1 when there is no template.
        fs.BaseVolume = fs.Src.volume;
        return fs;
    }

    /// <summary>
    /// Undoes Acquire. Exceptions during the stop and deactivate are swallowed, so InUse is always
    /// cleared and the slot can be reused, or pruned later if its object is gone.
    /// </summary>
    public static void Release(FakeSource fs)
    {
        if (fs == null) return;
        try
        {
            fs.ClearFade();
            if (fs.Src != null) { fs.Src.Stop(); fs.Src.clip = null; }
            if (fs.Go != null) fs.Go.SetActive(false);
        }
        catch { }
        fs.InUse = false;
    }

    /// <summary>
    /// Must run every frame with that frame's delta for FadeOut to progress; free sources are
    /// skipped.
    /// </summary>
    public static void TickPool(float dt)
    {
        for (int i = 0; i < Pool.Count; i++)
            if (Pool[i].InUse) Pool[i].Tick(dt);
    }

    /// <summary>
    /// Destroys every pooled GameObject and empties the list; the next Acquire builds a fresh pool.
    /// </summary>
    public static void DestroyAll()
    {
        foreach (var fs in Pool)
            try { if (fs.Go != null) Object.Destroy(fs.Go); } catch { }
        Pool.Clear();
    }

    /// <summary>Copies a template AudioSource's 3D sound settings onto another source.</summary>
    public static void CopySource(AudioSource from, AudioSource to, AudioSource mixerFallback)
    {
        // to must not be null. playOnAwake and loop are forced off in both branches.
        to.playOnAwake = false;
        to.loop = false;
        // With no template, falls back to a fully 3D source: logarithmic rolloff from 1 to 40
        // units, no doppler, routed to mixerFallback's group if one is given.
        if (from == null)
        {
            to.outputAudioMixerGroup = mixerFallback != null ? mixerFallback.outputAudioMixerGroup : null;
            to.spatialBlend = 1f;
            to.volume = 1f;
            to.rolloffMode = AudioRolloffMode.Logarithmic;
            to.minDistance = 1f;
            to.maxDistance = 40f;
            to.dopplerLevel = 0f;
            to.spread = 0f;
            to.priority = 128;
            return;
        }
        // The template's mixer group wins; the fallback's group is used only when the template has
        // none.
        to.outputAudioMixerGroup = from.outputAudioMixerGroup != null ? from.outputAudioMixerGroup : (mixerFallback != null ? mixerFallback.outputAudioMixerGroup : null);
        to.spatialBlend = from.spatialBlend;
        to.volume = from.volume;
        to.rolloffMode = from.rolloffMode;
        to.minDistance = from.minDistance;
        to.maxDistance = from.maxDistance;
        to.dopplerLevel = from.dopplerLevel;
        to.spread = from.spread;
        to.priority = from.priority;
        to.reverbZoneMix = from.reverbZoneMix;
        to.spatialize = from.spatialize;
        to.bypassEffects = from.bypassEffects;
        to.bypassListenerEffects = from.bypassListenerEffects;
        to.bypassReverbZones = from.bypassReverbZones;
        // The custom rolloff curve is copied only when the template uses it. Each curve copy is
        // wrapped, so a failure leaves to's existing curve in place.
        if (from.rolloffMode == AudioRolloffMode.Custom)
        {
            try { to.SetCustomCurve(AudioSourceCurveType.CustomRolloff, from.GetCustomCurve(AudioSourceCurveType.CustomRolloff)); } catch { }
        }
        try { to.SetCustomCurve(AudioSourceCurveType.SpatialBlend, from.GetCustomCurve(AudioSourceCurveType.SpatialBlend)); } catch { }
        try { to.SetCustomCurve(AudioSourceCurveType.Spread, from.GetCustomCurve(AudioSourceCurveType.Spread)); } catch { }
    }

    // Clips

    private static AudioClip _static;
    /// <summary>
    /// Builds the mono 44.1 kHz clip once, sized to whatever StaticNoise returns, and caches it.
    /// DontUnloadUnusedAsset stops Unity unloading it as unused while the cache holds it.
    /// </summary>
    public static AudioClip StaticClip()
    {
        if (_static != null) return _static;
        var data = StaticNoise.Generate(44100, 1.6f, 81);
        _static = AudioClip.Create("IsolationStatic", data.Length, 1, 44100, false);
        _static.SetData(data, 0);
        _static.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return _static;
    }

    // Geometry / spot checks

    public static int SightMask()
    {
        var som = StartOfRound.Instance;
        // With no round instance the mask is -1, meaning every layer, so Clear treats any collider
        // as blocking.
        if (som == null) return -1;
        return som.collidersAndRoomMask;
    }

    /// <summary>
    /// True when no non-trigger collider on the sight mask lies between a and b.
    /// </summary>
    public static bool Clear(Vector3 a, Vector3 b)
        => !Physics.Linecast(a, b, SightMask(), QueryTriggerInteraction.Ignore);

    /// <summary>Keeps a point on our floor, away from other players and the line towards them, and away from live enemies.</summary>
    public static bool PassesCommonRules(Vector3 p, PlayerControllerB local, bool allowOtherFloor)
    {
        // Rejects p if it is more than 4 units above or below the player (unless allowOtherFloor),
        // within 15 units of another living controlled player, or within 8 units of a live enemy.
        // It also rejects p near the bearing of a teammate on the same inside or outside side.
        var lp = local.transform.position;
        if (!allowOtherFloor && Mathf.Abs(p.y - lp.y) > 4f) return false;
        var som = StartOfRound.Instance;
        if (som != null && som.allPlayerScripts != null)
        {
            foreach (var o in som.allPlayerScripts)
            {
                if (o == null || o == local || !o.isPlayerControlled || o.isPlayerDead) continue;
                var op = o.transform.position;
                // Squared comparison: 15 × 15 = 225, so a point 14 units from a teammate fails.
                if ((op - p).sqrMagnitude < 15f * 15f) return false;
                // same floor: not where they just are, not lined up between us and them either
                if (o.isInsideFactory != local.isInsideFactory) continue;
                // Flattened so only horizontal bearing counts. With a teammate due north, a point
                // 20° off north is rejected and one 30° off passes. Near-zero vectors skip the
                // angle test.
                var toP = p - lp; var toO = op - lp; toP.y = 0; toO.y = 0;
                if (toP.sqrMagnitude > 0.01f && toO.sqrMagnitude > 0.01f && Vector3.Angle(toP, toO) <= 25f) return false;
            }
        }
        var rm = RoundManager.Instance;
        if (rm != null && rm.SpawnedEnemies != null)
        {
            foreach (var e in rm.SpawnedEnemies)
            {
                if (e == null || e.isEnemyDead) continue;
                if ((e.transform.position - p).sqrMagnitude < 8f * 8f) return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Degrees, 0 to 180, between the camera's forward and the direction to p; a point at the
    /// camera counts as dead centre.
    /// </summary>
    public static float AngleFromView(Camera cam, Vector3 p)
    {
        var d = p - cam.transform.position;
        if (d.sqrMagnitude < 0.0001f) return 0f;
        return Vector3.Angle(cam.transform.forward, d);
    }

    /// <summary>
    /// Casts down 6 units from 1 unit above p onto walkable surfaces. Returns the index of the
    /// first footstep surface whose tag matches the hit collider, or fallback on a miss or
    /// exception.
    /// </summary>
    public static int SurfaceIndexAt(Vector3 p, int fallback)
    {
        try
        {
            var som = StartOfRound.Instance;
            if (som == null || som.footstepSurfaces == null) return fallback;
            if (Physics.Raycast(new Ray(p + Vector3.up, Vector3.down), out var hit, 6f, som.walkableSurfacesMask, QueryTriggerInteraction.Ignore)
                && hit.collider != null)
            {
                for (int i = 0; i < som.footstepSurfaces.Length; i++)
                {
                    var s = som.footstepSurfaces[i];
                    if (s != null && !string.IsNullOrEmpty(s.surfaceTag) && hit.collider.CompareTag(s.surfaceTag)) return i;
                }
            }
        }
        catch { }
        return fallback;
    }

    /// <summary>
    /// Moves p to the nearest NavMesh point within 2 units; on failure, snapped stays p and the
    /// result is false.
    /// </summary>
    public static bool Snap(Vector3 p, out Vector3 snapped)
    {
        if (UnityEngine.AI.NavMesh.SamplePosition(p, out var hit, 2.0f, UnityEngine.AI.NavMesh.AllAreas)) { snapped = hit.position; return true; }
        snapped = p;
        return false;
    }

    /// <summary>
    /// Filter for Check. Distances are measured from the player's position. The view angle and
    /// sight line use the point raised by SightHeight, and leaving both Hidden and Visible false
    /// skips the sight test.
    /// </summary>
    public struct Query
    {
        public float MinDist;
        public float MaxDist;
        public float MinAngle;     // from crosshair, only used with MaxAngle > 0
        public float MaxAngle;
        public bool Hidden;        // line of sight blocked
        public bool Visible;       // line of sight open
        public float SightHeight;  // where the source's head is
    }

    /// <summary>
    /// Scratch list, cleared at the start of each TryNodePoint call so it doesn't allocate.
    /// </summary>
    private static readonly List<Vector3> Candidates = new List<Vector3>(256);

    /// <summary>
    /// Picks a point from the level's AI nodes that works for what we're doing: in range, in view cone or not, not anyone else's spot.
    /// </summary>
    public static bool TryNodePoint(PlayerControllerB local, Camera cam, Query q, out Vector3 point)
    {
        point = Vector3.zero;
        var rm = RoundManager.Instance;
        if (rm == null || rm.insideAINodes == null || rm.insideAINodes.Length == 0 || cam == null) return false;
        var lp = local.transform.position;
        Candidates.Clear();
        // Widened by 2 units each way because Snap can move a node up to 2 units, and Check
        // applies the exact range later. For example, 20 to 35 keeps nodes 18 to 37 away.
        float minD = Mathf.Max(0f, q.MinDist - 2f), maxD = q.MaxDist + 2f;
        foreach (var n in rm.insideAINodes)
        {
            if (n == null) continue;
            var p = n.transform.position;
            float d = Vector3.Distance(p, lp);
            if (d < minD || d > maxD) continue;
            Candidates.Add(p);
        }
        // Up to 12 random candidates are tried, each removed once drawn so none repeats.
        for (int attempt = 0; attempt < 12 && Candidates.Count > 0; attempt++)
        {
            int idx = Rng.Next(Candidates.Count);
            var cand = Candidates[idx];
            Candidates.RemoveAt(idx);
            if (!Snap(cand, out var snapped)) continue;
            if (!Check(local, cam, q, snapped)) continue;
            point = snapped;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Cheapest tests first: distance, then view angle, then PassesCommonRules with the same floor
    /// required, then the line cast last.
    /// </summary>
    public static bool Check(PlayerControllerB local, Camera cam, Query q, Vector3 p)
    {
        float d = Vector3.Distance(p, local.transform.position);
        if (d < q.MinDist || d > q.MaxDist) return false;
        if (q.MaxAngle > 0f)
        {
            // For example, MinAngle 30 and MaxAngle 55 keep the point off to the side of the
            // crosshair, neither centred nor behind.
            float a = AngleFromView(cam, p + Vector3.up * q.SightHeight);
            if (a < q.MinAngle || a > q.MaxAngle) return false;
        }
        if (!PassesCommonRules(p, local, false)) return false;
        if (q.Hidden || q.Visible)
        {
            // A single cast serves both Hidden and Visible, from the camera to the raised point.
            bool clear = Clear(cam.transform.position, p + Vector3.up * q.SightHeight);
            if (q.Hidden && clear) return false;
            if (q.Visible && !clear) return false;
        }
        return true;
    }

    /// <summary>For effects with no depth (pops): raw around a view direction, snapped to the mesh.</summary>
    public static bool TryAround(PlayerControllerB local, Camera cam, float minBearing, float maxBearing, float minR, float maxR, out Vector3 point)
    {
        // Bearings are degrees around the vertical from the camera's flattened forward. When the
        // player looks straight up or down, the body's forward is used instead.
        point = Vector3.zero;
        var fwd = cam.transform.forward; fwd.y = 0;
        if (fwd.sqrMagnitude < 0.001f) fwd = local.transform.forward;
        fwd.Normalize();
        var lp = local.transform.position;
        for (int i = 0; i < 12; i++)
        {
            var dir = Quaternion.AngleAxis(R(minBearing, maxBearing), Vector3.up) * fwd;
            if (!Snap(lp + dir * R(minR, maxR), out var s)) continue;
            float d = Vector3.Distance(s, lp);
            // The snapped distance may drift to 75% to 125% of the radii; minR 4 and maxR 8 accept
            // 3 to 10 units.
            if (d < minR * 0.75f || d > maxR * 1.25f || !PassesCommonRules(s, local, false)) continue;
            point = s;
            return true;
        }
        return false;
    }
}
