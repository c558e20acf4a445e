/*
 * Generates a buffer of seeded, repeatable noise. The noise passes through a 300 Hz high-pass and
 * then a 3 kHz low-pass, has a level that drifts in blocks, and includes rare loud spikes. It is
 * then scaled to a 0.5 peak with short linear fades at both ends. The nested Biquad keeps
 * per-instance filter state, so each filter handles one stream in order.
 */
using System;

namespace Isolation {
    internal static class StaticNoise {
        public static float[] Generate(int sampleRate, float seconds, int seed) {
            // The buffer always holds at least one sample. For example, 48000 Hz for 0.5 s gives
            // 24000 samples.
            int n = Math.Max(1, (int)(sampleRate * seconds));
            float[] data = new float[n];
            Random rng = new Random(seed);
            Biquad hp = Biquad.HighPass(sampleRate, 300f, 0.707f);
            Biquad lp = Biquad.LowPass(sampleRate, 3000f, 0.707f);
            float gain = 1f;

            // White noise with occasional crackle spikes and block-level level wobble.
            for (int i = 0; i < n; i++) {
                float s = (float)(rng.NextDouble() * 2.0 - 1.0);
                // About 0.15% of samples are boosted six times.
                if (rng.NextDouble() < 0.0015) s *= 6f;
                // The gain is redrawn every 256 samples and stays in [0.75, 1).
                if ((i & 255) == 0) gain = 0.75f + 0.25f * (float)rng.NextDouble();
                data[i] = lp.Process(hp.Process(s)) * gain;
            }

            // Normalise to a fixed peak and fade the edges so looping and cut-offs stay click-free.
            float peak = 0;
            for (int i = 0; i < n; i++) { float a = Math.Abs(data[i]); if (a > peak) peak = a; }
            // A silent buffer gets a factor of 0, so it stays all zeros instead of dividing by
            // zero.
            float norm = peak > 0 ? 0.5f / peak : 0f;
            // The fade is 15 ms, for example 720 samples at 48 kHz. It is capped at half the
            // buffer so the two fades cannot overlap.
            int edge = Math.Min(n / 2, (int)(sampleRate * 0.015f));
            for (int i = 0; i < n; i++) {
                float e = 1f;
                if (i < edge) e = i / (float)edge;
                else if (i >= n - edge) e = (n - 1 - i) / (float)edge;
                data[i] *= norm * e;
            }
            return data;
        }

        internal sealed class Biquad {
            private readonly float b0, b1, b2, a1, a2;
            private float x1, x2, y1, y2;
            /// <summary>
            /// All coefficients are divided by a0, so Process can use the difference equation
            /// without a leading divisor.
            /// </summary>
            private Biquad(float b0, float b1, float b2, float a0, float a1, float a2) {
                this.b0 = b0 / a0; this.b1 = b1 / a0; this.b2 = b2 / a0; this.a1 = a1 / a0; this.a2 = a2 / a0;
            }
            public static Biquad LowPass(float rate, float f, float q) {
                // These are the standard RBJ cookbook terms: w is the normalised angular
                // frequency, and al sets the bandwidth from q.
                double w = 2 * Math.PI * f / rate, c = Math.Cos(w), al = Math.Sin(w) / (2 * q);
                return new Biquad((float)((1 - c) / 2), (float)(1 - c), (float)((1 - c) / 2), (float)(1 + al), (float)(-2 * c), (float)(1 - al));
            }
            public static Biquad HighPass(float rate, float f, float q) {
                double w = 2 * Math.PI * f / rate, c = Math.Cos(w), al = Math.Sin(w) / (2 * q);
                return new Biquad((float)((1 + c) / 2), (float)(-(1 + c)), (float)((1 + c) / 2), (float)(1 + al), (float)(-2 * c), (float)(1 - al));
            }
            public float Process(float x) {
                // Direct form I, which uses the last two inputs and outputs.
                float y = b0 * x + b1 * x1 + b2 * x2 - a1 * y1 - a2 * y2;
                x2 = x1; x1 = x; y2 = y1; y1 = y;
                return y;
            }
        }
    }
}
