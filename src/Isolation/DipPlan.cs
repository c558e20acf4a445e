/*
 * Builds two to four short windows, each inside its own equal slot of the span from 0 to Total, so
 * they never overlap. At returns a window's factor for a time inside it and 1 everywhere else.
 * Total is in [0.3, 0.6) and each factor is in [0.1, 0.3).
 */
using System;

namespace Isolation {
    internal sealed class DipPlan {
        public readonly float[] Start, End, Factor;
        public readonly float Total;

        public DipPlan(Random rng) {
            int count = 2 + rng.Next(3);
            Total = 0.3f + 0.3f * (float)rng.NextDouble();
            Start = new float[count]; End = new float[count]; Factor = new float[count];
            float slot = Total / count;
            for (int i = 0; i < count; i++) {
                float len = slot * (0.35f + 0.3f * (float)rng.NextDouble());
                // The start is offset at most slot minus len into slot i, so the window ends by (i
                // + 1) * slot. For example, with Total 0.4 and count 2, slot is 0.2, and a len of
                // 0.1 places window 1 somewhere in [0.2, 0.4).
                float start = i * slot + (slot - len) * (float)rng.NextDouble();
                Start[i] = start; End[i] = start + len;
                Factor[i] = 0.1f + 0.2f * (float)rng.NextDouble();
            }
        }

        public float At(float t) {
            // Start is inclusive and End is exclusive.
            for (int i = 0; i < Start.Length; i++) if (t >= Start[i] && t < End[i]) return Factor[i];
            return 1f;
        }
    }
}
