/*
 * Decodes Ogg Opus bytes into mono 48 kHz float samples, using decoder types located by name at
 * run time through reflection. Look resolves the Concentus reader and decoder members, plus a
 * MimicPlus AudioUtil method, once; Decode uses Concentus when all four of its members were found,
 * else the MimicPlus method, else returns null. DecodeTrimmed builds on Decode to drop clips
 * shorter than 0.4 s, cut them to a maximum length and fade both ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Isolation
{
    internal static class OpusDecode
    {
        public const int Rate = 48000;

        private static bool _looked;
        private static MethodInfo _create;
        private static MethodInfo _decodeNext;
        private static MethodInfo _hasNext;
        private static MethodInfo _mimic;
        private static ConstructorInfo _streamCtor;

        internal static void Prepare()
        {
            Look();
        }

        private static void Look()
        {
            // The flag is set before the lookup, so a failed lookup is never retried; the fields
            // then stay null and Decode returns null.
            if (_looked) return;
            _looked = true;
            try
            {
                Type factory = QuietTypes.Find("Concentus.OpusCodecFactory");
                Type stream = QuietTypes.Find("Concentus.Oggfile.OpusOggReadStream");
                Type iface = QuietTypes.Find("Concentus.IOpusDecoder");
                if (factory != null && stream != null && iface != null)
                {
                    // Decode calls this with the Rate, one channel and a null TextWriter.
                    _create = factory.GetMethod("CreateDecoder", new[] { typeof(int), typeof(int), typeof(TextWriter) });
                    _streamCtor = stream.GetConstructor(new[] { iface, typeof(Stream) });
                    _decodeNext = stream.GetMethod("DecodeNextPacket", Type.EmptyTypes);
                    _hasNext = stream.GetProperty("HasNextPacket")?.GetGetMethod();
                }
            }
            catch { _create = null; }
            try
            {
                Type util = QuietTypes.Find("MimicPlus.AudioUtil");
                _mimic = util?.GetMethod("DecodeOggOpus", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(byte[]) }, null);
                // Requiring a float[] return keeps the "as float[]" cast in Decode meaningful.
                if (_mimic != null && _mimic.ReturnType != typeof(float[])) _mimic = null;
            }
            catch { _mimic = null; }
        }

        // Returns mono float samples at 48 kHz, or null.
        public static float[] Decode(byte[] data)
        {
            Look();
            if (_create != null && _streamCtor != null && _decodeNext != null && _hasNext != null)
            {
                List<float> all = new List<float>(Rate * 3);
                object dec = _create.Invoke(null, new object[] { Rate, 1, null });
                using (MemoryStream ms = new MemoryStream(data))
                {
                    object os = _streamCtor.Invoke(new object[] { dec, ms });
                    int guard = 0;
                    // The guard stops after 5000 packets even if the reader keeps reporting more.
                    while ((bool)_hasNext.Invoke(os, null) && guard++ < 5000)
                    {
                        // 16-bit PCM is scaled by 1/32768 into the range -1 to just under 1.
                        if (_decodeNext.Invoke(os, null) is short[] pcm)
                            for (int i = 0; i < pcm.Length; i++) all.Add(pcm[i] / 32768f);
                    }
                }
                return all.ToArray();
            }
            if (_mimic != null)
            {
                return _mimic.Invoke(null, new object[] { data }) as float[];
            }
            return null;
        }

        public static float[] DecodeTrimmed(byte[] data, float maxSeconds)
        {
            float[] all = Decode(data);
            // 0.4 s at 48 kHz is 19200 samples; anything shorter is rejected.
            if (all == null || all.Length < Rate * 0.4f) return null;
            // For example, maxSeconds 2.5 gives 120000 samples.
            int max = (int)(Rate * maxSeconds);
            if (all.Length > max) Array.Resize(ref all, max);
            // 480 * 6 is 2880 samples (60 ms), fading linearly to 0 at the last sample; the
            // fade-in below is 480 samples (10 ms), starting from 0 at the first sample.
            int fadeOut = Math.Min(all.Length / 2, 480 * 6);
            for (int i = 0; i < fadeOut; i++) all[all.Length - 1 - i] *= (float)i / fadeOut;
            int fadeIn = Math.Min(all.Length / 2, 480);
            for (int i = 0; i < fadeIn; i++) all[i] *= (float)i / fadeIn;
            return all;
        }
    }
}
