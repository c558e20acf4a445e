using System;
using System.IO;

namespace Isolation
{
    // Picks one of this PC's Mirage recording files as raw bytes, for the name
    // call clip. The bytes are copied and opus-decoded in memory; nothing on
    // disk is changed, moved or deleted.
    internal static class MirageFiles
    {
        /// <summary>
        /// Returns null when there is no folder, no .opus file, nothing readable, or no line
        /// between 0.6 and 8 s.
        /// </summary>
        public static byte[] Pick()
        {
            try
            {
                string dir = MirageBridge.RecordingDirectory();
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return null;
                string[] files = Directory.GetFiles(dir, "*.opus");
                if (files.Length == 0) return null;
                // Prefer a line a second to two seconds long; fall back to any.
                byte[] fallback = null;
                double fallbackSeconds = double.MaxValue;
                // Partial Fisher–Yates shuffle: looks at up to 12 distinct random files, each
                // once.
                for (int tries = 0; tries < 12 && tries < files.Length; tries++)
                {
                    int idx = Fx.Rng.Next(tries, files.Length);
                    string pick = files[idx];
                    files[idx] = files[tries];
                    files[tries] = pick;
                    FileInfo fi = new FileInfo(pick);
                    // Files under 600 bytes or over MaxBytes are skipped without reading them.
                    if (fi.Length < 600 || fi.Length > Voice.MaxBytes) continue;
                    byte[] data;
                    using (FileStream fs = new FileStream(pick, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        data = new byte[fs.Length];
                        int got = 0;
                        while (got < data.Length)
                        {
                            int n = fs.Read(data, got, data.Length - got);
                            if (n <= 0) break;
                            got += n;
                        }
                        // A short read, such as a file shrinking during the read, skips the file.
                        if (got != data.Length) continue;
                    }
                    double seconds = OggInfo.OpusSeconds(data);
                    if (seconds >= 0.6 && seconds <= 2.5) return data;
                    // Lines up to 8 s are kept as a fallback, the shortest preferred.
                    // DecodeTrimmed later cuts them to 2.5 s.
                    if (seconds > 2.5 && seconds <= 8.0 && seconds < fallbackSeconds)
                    {
                        fallback = data;
                        fallbackSeconds = seconds;
                    }
                }
                return fallback;
            }
            catch (Exception e)
            {
                Plugin.Debug("Mirage recordings unreadable: " + e.Message);
                return null;
            }
        }
    }
}
