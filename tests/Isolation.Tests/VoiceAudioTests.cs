using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Isolation.Tests
{
    /// <summary>Ogg Opus lengths from the framing, and the trimmed, faded decode of a clip.</summary>
    public class VoiceAudioTests
    {
        private static bool _installed;

        /// <summary>
        /// The example host installs the Ogg reader as a scenario would; in this process it must come
        /// before the plug-in first looks for a decoder, which it does once.
        /// </summary>
        internal static void InstallOggReader()
        {
            if (_installed) return;
            _installed = true;
            new IsolationHost.Scenario(HostRun.NewConfigDir()).Run(new[] { "mod Concentus.Oggfile" });
        }

        /// <summary>An Ogg page header at the start of a buffer of the given size, with that granule position.</summary>
        private static byte[] Page(int size, long granule, int preSkip, int headAt = 28)
        {
            var d = new byte[size];
            "OggS"u8.ToArray().CopyTo(d, 0);
            BitConverter.GetBytes(granule).CopyTo(d, 6);
            "OpusHead"u8.ToArray().CopyTo(d, headAt);
            d[headAt + 10] = (byte)(preSkip & 255);
            d[headAt + 11] = (byte)(preSkip >> 8);
            return d;
        }

        [Fact]
        public void OpusSecondsComeFromTheLastGranuleLessThePreSkip()
        {
            Assert.Equal(1.0, OggInfo.OpusSeconds(IsolationHost.Scenario.Record("tone", new[] { "1" })), 3);
            // The last page wins: a second header later in the data carries granule 96312.
            byte[] two = Page(120, 480, 312);
            "OggS"u8.ToArray().CopyTo(two, 60);
            BitConverter.GetBytes(96312L).CopyTo(two, 66);
            Assert.Equal(2.0, OggInfo.OpusSeconds(two), 6);
        }

        [Fact]
        public void OpusSecondsRejectWhatIsNotAnOggOpusStream()
        {
            Assert.Equal(-1, OggInfo.OpusSeconds(null));
            Assert.Equal(-1, OggInfo.OpusSeconds(Page(46, 96312, 312, 10)));
            Assert.Equal(-1, OggInfo.OpusSeconds(Page(300, 0, 312)));
            Assert.Equal(-1, OggInfo.OpusSeconds(Page(300, 96312, 312, 195)));
            byte[] notOgg = Page(100, 96312, 312);
            notOgg[0] = (byte)'X';
            Assert.Equal(-1, OggInfo.OpusSeconds(notOgg));
        }

        [Fact]
        public void DecodeTrimsToTheLimitFadesBothEndsAndDropsVeryShortClips()
        {
            InstallOggReader();
            float[] half = OpusDecode.DecodeTrimmed(IsolationHost.Scenario.Record("tone", new[] { "1" }), 0.5f);
            Assert.Equal(24000, half.Length);
            float peak = half.Skip(3000).Take(18000).Max(Math.Abs);
            Assert.InRange(peak, 0.4f, 0.6f);
            Assert.Equal(0f, half[0]);
            Assert.True(half.Take(48).Max(Math.Abs) < peak * 0.11f);
            Assert.Equal(0f, half[half.Length - 1]);
            Assert.True(half.Skip(half.Length - 288).Max(Math.Abs) < peak * 0.11f);

            Assert.Equal(48000, OpusDecode.DecodeTrimmed(IsolationHost.Scenario.Record("tone", new[] { "1" }), 2.5f).Length);
            Assert.Null(OpusDecode.DecodeTrimmed(IsolationHost.Scenario.Record("tone", new[] { "0.3" }), 2.5f));
        }
    }
}
