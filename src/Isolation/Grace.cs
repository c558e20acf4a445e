namespace Isolation;

/// <summary>The quiet-time rules before a catch is ever allowed. Floats over "now" so there's no Time.time in here.</summary>
internal sealed class Grace
{
    /// <summary>
    /// Negative infinity means the event never happened, so its rule passes.
    /// </summary>
    public float LandedAt = float.NegativeInfinity;
    public float EnteredAt = float.NegativeInfinity;
    public float RegroupAt = float.NegativeInfinity;

    public const float AfterLanding = 90f;
    public const float AfterEntering = 60f;
    public const float AfterRegroup = 20f;

    public void Reset(float now)
    {
        LandedAt = now;
        // After Reset only the landing rule applies.
        EnteredAt = float.NegativeInfinity;
        RegroupAt = float.NegativeInfinity;
    }

    public bool Passed(float now)
        => now - LandedAt >= AfterLanding
           && now - EnteredAt >= AfterEntering
           && now - RegroupAt >= AfterRegroup;
}
