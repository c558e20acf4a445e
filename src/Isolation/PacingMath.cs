namespace Isolation;

/// <summary>The schedule and the cues' own maths — no Unity in here.</summary>
internal static class PacingMath
{
    /// <summary>The base gap between catches at a given level: gapStart below 25, gapEnd at 100, linear between.</summary>
    public static float BaseGap(float level, float gapStart, float gapEnd)
    {
        // E.g. level 62.5 gives t 0.5, halfway between gapStart and gapEnd.
        float t = (level - 25f) / 75f;
        if (t < 0f) t = 0f; else if (t > 1f) t = 1f;
        return gapStart + (gapEnd - gapStart) * t;
    }

    /// <summary>The actual gap after an intensity scales it and ±30% jitter is applied.</summary>
    public static float Gap(float level, float gapStart, float gapEnd, float intensity, double u01)
    {
        // Keeps the division finite; the gap grows to at most 20× base.
        if (intensity < 0.05f) intensity = 0.05f;
        // u01 0 gives 0.7×, 1 gives 1.3×. E.g. base 60, intensity 2, u01 0.5: 30.
        return (float)(BaseGap(level, gapStart, gapEnd) / intensity * (0.7 + 0.6 * u01));
    }

    /// <summary>A roll's chance to land: 15% at intensity 1, capped at 1 above that.</summary>
    public static float RollChance(float intensity)
    {
        float p = 0.15f * intensity;
        return p < 0f ? 0f : (p > 1f ? 1f : p);
    }

    /// <summary>Picks an index from weights, or -1 if there are none. Negative weights count as zero.</summary>
    public static int PickWeighted(System.Collections.Generic.IList<float> weights, double u01)
    {
        double total = 0;
        for (int i = 0; i < weights.Count; i++) if (weights[i] > 0f) total += weights[i];
        if (total <= 0) return -1;
        // u01 is expected in [0, 1). If rounding runs r past the end, the last positive weight is
        // returned.
        double r = u01 * total;
        int last = -1;
        for (int i = 0; i < weights.Count; i++)
        {
            if (weights[i] <= 0f) continue;
            last = i;
            if (r < weights[i]) return i;
            r -= weights[i];
        }
        return last;
    }
}
