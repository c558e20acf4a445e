using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Isolation;

/// <summary>
/// One of the teammate's own voice clips, played from a hidden distant node, muffled.
/// Held back for a minute after Mimic+ has played other crewmates' radio clips.
/// </summary>
internal sealed class NameCallEffect : OneShotEffect
{
    public override string Precheck(Ctx c)
    {
        if (c.Copy == null) return "no teammate to copy";
        if (Voice.ClipFor(c.Copy) == null) return "no voice clip";
        if (Time.time - Runner.MimicEndedAt < 60f) return "Mimic+ radio just played";
        return "";
    }

    public override string Start(Ctx c)
    {
        C = c;
        var clip = Voice.ClipFor(c.Copy);
        if (clip == null) return "no voice clip";
        var q = new Fx.Query { MinDist = 20f, MaxDist = 35f, Hidden = true, SightHeight = 1.6f };
        if (!Fx.TryNodePoint(c.Local, c.Cam, q, out var spot)) return "no hidden spot";
        // Voice at 1.6 up, the same SightHeight the hidden-line check used, so the blocked line is
        // the one the sound comes from.
        var voicePos = spot + Vector3.up * 1.6f;
        if (!Play(voicePos, c.Copy.currentVoiceChatAudioSource, clip, 1f))
            return "no audio source";
        // At least 0.8 and never above 1. A range of at least 40 keeps it audible from the query's
        // farthest 35.
        Src.Src.volume = Mathf.Clamp(Mathf.Max(Src.Src.volume, 0.8f), 0, 1);
        if (Src.Src.maxDistance < 40f) Src.Src.maxDistance = 40f;
        // muffled so you can't place the exact spot
        if (Src.Occ != null)
        {
            Src.Occ.overridingLowPass = true;
            Src.Occ.lowPassOverride = 2500f;
            Src.Occ.useReverb = true;
        }
        // Recorded only after playback started, so a failed start doesn't count the clip as used.
        Voice.ClipUsed(c.Copy);
        return "";
    }
}
