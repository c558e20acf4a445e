using System;

namespace Isolation {
    // Reads an Ogg Opus file's exact length from its own framing. The last Ogg page carries a
    // granule position (48 kHz samples), so length is granule minus the OpusHead pre-skip.
    internal static class OggInfo {
        public static double OpusSeconds(byte[] data) {
            if (data == null || data.Length < 47) return -1;
            if (!IsCapture(data, 0)) return -1;
            // OpusHead is looked for only in the first 200 bytes.
            int head = FindAscii(data, "OpusHead", 0, Math.Min(data.Length, 200));
            if (head < 0 || head + 12 > data.Length) return -1;
            // The pre-skip is a little-endian 16-bit value at offset 10 of the OpusHead header.
            int preSkip = data[head + 10] | (data[head + 11] << 8);
            // Scans backward from the last offset where a 27-byte page header fits, so the first
            // match is the last page.
            for (int i = data.Length - 27; i >= 0; i--) {
                if (!IsCapture(data, i)) continue;
                long g = BitConverter.ToInt64(data, i + 6);
                // A non-positive granule gives -1 instead of falling back to an earlier page.
                if (g <= 0) return -1;
                // Granule 96312 with pre-skip 312 gives 96000 / 48000 = 2.0 seconds.
                return (g - preSkip) / 48000.0;
            }
            return -1;
        }

        private static bool IsCapture(byte[] d, int i) {
            // A match needs all 27 header bytes in range, not just the four signature bytes.
            return i + 27 <= d.Length && d[i] == 79 && d[i + 1] == 103 && d[i + 2] == 103 && d[i + 3] == 83;
        }

        private static int FindAscii(byte[] d, string s, int from, int to) {
            for (int i = from; i + s.Length <= to; i++) {
                bool ok = true;
                for (int k = 0; k < s.Length; k++) if (d[i + k] != (byte)s[k]) { ok = false; break; }
                if (ok) return i;
            }
            return -1;
        }
    }
}
