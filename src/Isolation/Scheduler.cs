namespace Isolation;

/// <summary>The gap and the roll. The tick only asks: is a roll due now, and did an effect end now.</summary>
internal sealed class Scheduler
{
    public float NextAllowedAt = float.NegativeInfinity;
    public float NextRollAt = float.NegativeInfinity;

    public void Reset()
    {
        NextAllowedAt = float.NegativeInfinity;
        NextRollAt = float.NegativeInfinity;
    }

    /// <summary>2-second cadence, so the random rolls can't cluster.</summary>
    public const float RollInterval = 2f;

    /// <summary>True once the cadence is up; the next roll point is pushed ahead.</summary>
    public bool RollDue(float now)
    {
        // Blocked by both the gap and the cadence. A false return leaves NextRollAt alone.
        if (now < NextAllowedAt || now < NextRollAt) return false;
        // Counted from this call, not the missed slot, so skipped rolls don't pile up.
        NextRollAt = now + RollInterval;
        return true;
    }

    /// <summary>The gap starts now — it's measured from when the last effect ended.</summary>
    public void OnEffectEnded(float now, float gap) => NextAllowedAt = now + gap;
}
