using System;

namespace SpectateVoiceVolume;

/// <summary>Math for the Dead↔Alive voice slider. 0 = all dead, 0.5 = both normal, 1 = all alive.</summary>
public static class SpectatorBalance
{
    /// <summary>
    /// Two halves of one slider: below 0.5 living voices fade, above it dead voices fade. Example:
    /// balance 0.25 gives dead 1, alive 0.5.
    /// </summary>
    public static (float deadFactor, float aliveFactor) Factors(float balance)
    {
        // Clamp first so NaN-free out-of-range input still maps to 0 to 1 factors.
        balance = Clamp01(balance);
        float dead = Clamp01(2f * (1f - balance));
        float alive = Clamp01(2f * balance);
        return (dead, alive);
    }

    private static float Clamp01(float v) => v < 0f ? 0f : (v > 1f ? 1f : v);
}
