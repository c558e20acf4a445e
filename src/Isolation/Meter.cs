using UnityEngine;

namespace Isolation;

/// <summary>The numbers the tick runs on, gathered off Config at the top of each tick.</summary>
internal sealed class MeterSettings
{
    public float BuildPerMinute = 20f;
    public float MinDistance = 25f;
    public float DistanceBonusMax = 1.5f;
    public float DecayPerMinuteCompany = 15f;
    public float DecayPerMinuteOutside = 30f;
}

internal static class MeterMath
{
    public const float Max = 100f;
    /// <summary>The time a full meter takes to drain after regrouping.</summary>
    public const float RegroupDrainSeconds = 3f;

    /// <summary>1 at minDistance or closer, bonusMax three minDistances out, clamped.</summary>
    public static float DistanceFactor(float nearest, float minDistance, float bonusMax)
    {
        // A bonus below 1 would slow building at a distance, so it is floored at 1.
        if (bonusMax < 1f) bonusMax = 1f;
        // An unknown or infinite distance counts as the farthest.
        if (float.IsNaN(nearest) || float.IsInfinity(nearest)) return bonusMax;
        if (minDistance <= 0.01f) return bonusMax;
        if (nearest <= minDistance) return 1f;
        // E.g. minDistance 25, bonusMax 1.5: nearest 50 gives t 0.5 and factor 1.25; 75 or more
        // gives 1.5.
        float t = (nearest - minDistance) / (2f * minDistance);
        if (t >= 1f) return bonusMax;
        return 1f + (bonusMax - 1f) * t;
    }

    /// <summary>Which of the four bands the tick runs on. Drain isn't a band.</summary>
    public static int Tier(float level)
    {
        // Bands: below 25, 25–50, 50–75, 75 and up.
        if (level >= 75) return 3;
        if (level >= 50) return 2;
        if (level >= 25) return 1;
        return 0;
    }

    public static float Clamp(float v) => v < 0f ? 0f : (v > Max ? Max : v);
}

/// <summary>Everything about the meter itself that isn't Unity — the tick's only real state.</summary>
internal sealed class Meter
{
    public float Level;
    /// <summary>True while draining after regrouping. The level counts down to zero.</summary>
    public bool Draining { get; private set; }

    public void Reset()
    {
        Level = 0f;
        Draining = false;
        _drainRate = 0f;
    }

    private float _drainRate;

    /// <summary>Starts draining when the player regroups — a full meter goes to empty in 3 seconds.</summary>
    public void StartRegroupDrain()
    {
        // Nothing to drain; this also avoids a zero rate.
        if (Level <= 0f)
        {
            Level = 0f;
            Draining = false;
            return;
        }
        // The rate is fixed from the starting level, e.g. 60 drains at 20/s, so any level empties
        // in 3 s.
        _drainRate = Level / MeterMath.RegroupDrainSeconds;
        Draining = true;
    }

    public void Add(float delta) => Level = MeterMath.Clamp(Level + delta);

    /// <summary>
    /// One tick's worth of meter and outcome. <paramref name="nearestDistance"/> is only read while alone.
    /// </summary>
    public void Step(Situation s, float dt, float nearestDistance, MeterSettings m)
    {
        // Zero or negative dt leaves everything unchanged.
        if (dt <= 0f) return;

        if (s == Situation.Frozen)
        {
            Reset();
            return;
        }

        // While draining, every situation but Frozen is ignored, so building resumes only after
        // zero.
        if (Draining)
        {
            Level -= _drainRate * dt;
            if (Level <= 0f)
            {
                Level = 0f;
                Draining = false;
            }
            return;
        }

        switch (s)
        {
            case Situation.Alone:
            {
                float factor = MeterMath.DistanceFactor(nearestDistance, m.MinDistance, m.DistanceBonusMax);
                // At 20/min and factor 1, 0 to 100 takes 300 s; at factor 1.5, 200 s.
                Level = MeterMath.Clamp(Level + (m.BuildPerMinute / 60f) * factor * dt);
                return;
            }
            case Situation.Company:
                Level = MeterMath.Clamp(Level - (m.DecayPerMinuteCompany / 60f) * dt);
                return;
            case Situation.Outside:
                Level = MeterMath.Clamp(Level - (m.DecayPerMinuteOutside / 60f) * dt);
                return;
            case Situation.Regrouped:
                // Drops to zero at once, unlike the 3-second drain.
                Level = 0f;
                return;
        }
    }
}
