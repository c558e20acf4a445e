// Stands in for Concentus.Oggfile's OpusOggReadStream (that package is not served): reads the Ogg
// pages of an Ogg Opus stream, joins their segments into packets, skips the OpusHead and OpusTags
// headers and hands each audio packet to the served Concentus decoder. The OpusHead pre-skip is
// dropped from the start and the last page's granule position cuts the end.
using System;
using System.Collections.Generic;
using System.IO;

namespace Concentus.Oggfile
{
    public class OpusOggReadStream
    {
        /// <summary>120 ms at 48 kHz, the longest an Opus packet decodes to.</summary>
        private const int MaxFrame = 5760;

        private readonly IOpusDecoder _decoder;
        private readonly Stream _stream;
        private readonly Queue<byte[]> _packets = new Queue<byte[]>();
        private readonly List<byte> _partial = new List<byte>();
        private int _headersLeft = 2;
        private int _preSkip;
        private long _lastGranule = -1;
        private long _decoded;
        private bool _ended;
        private bool _lastPage;

        public OpusOggReadStream(IOpusDecoder decoder, Stream oggFileInput)
        {
            _decoder = decoder;
            _stream = oggFileInput;
        }

        public bool HasNextPacket
        {
            get
            {
                Fill();
                return _packets.Count > 0;
            }
        }

        /// <summary>The next packet's samples (channels interleaved), or null when there is none.</summary>
        public short[] DecodeNextPacket()
        {
            Fill();
            if (_packets.Count == 0) return null;
            byte[] packet = _packets.Dequeue();
            int channels = _decoder.NumChannels;
            short[] pcm = new short[MaxFrame * channels];
            int n = _decoder.Decode(packet, pcm, MaxFrame, false);
            // Granule positions and the pre-skip count 48 kHz samples; the decoder may run slower.
            int perSample = 48000 / _decoder.SampleRate;
            long start = _decoded;
            long end = _decoded += n;
            long limit = _lastPage && _packets.Count == 0 && _lastGranule >= 0 ? _lastGranule / perSample : end;
            long from = Math.Max(start, _preSkip / perSample) - start;
            long to = Math.Min(end, limit) - start;
            short[] output = new short[Math.Max(0, to - from) * channels];
            Array.Copy(pcm, from * channels, output, 0, output.Length);
            return output;
        }

        /// <summary>Reads pages until a whole audio packet is queued or the stream ends.</summary>
        private void Fill()
        {
            while (_packets.Count == 0 && !_ended) ReadPage();
        }

        private void ReadPage()
        {
            byte[] header = new byte[27];
            if (!ReadFully(header, 27) || header[0] != (byte)'O' || header[1] != (byte)'g' || header[2] != (byte)'g' || header[3] != (byte)'S')
            {
                _ended = true;
                return;
            }
            byte flags = header[5];
            long granule = BitConverter.ToInt64(header, 6);
            byte[] lacing = new byte[header[26]];
            if (!ReadFully(lacing, lacing.Length)) { _ended = true; return; }
            // A packet is the run of segments up to one shorter than 255 bytes; a page may end inside one.
            foreach (byte size in lacing)
            {
                byte[] segment = new byte[size];
                if (!ReadFully(segment, size)) { _ended = true; return; }
                _partial.AddRange(segment);
                if (size == 255) continue;
                Packet(_partial.ToArray());
                _partial.Clear();
            }
            if (granule >= 0) _lastGranule = granule;
            if ((flags & 4) != 0) { _lastPage = true; _ended = true; }
        }

        private void Packet(byte[] packet)
        {
            if (_headersLeft == 0) { _packets.Enqueue(packet); return; }
            // OpusHead carries the pre-skip at bytes 10-11; OpusTags carries nothing the decoder needs.
            if (_headersLeft == 2)
            {
                if (packet.Length < 19 || System.Text.Encoding.ASCII.GetString(packet, 0, 8) != "OpusHead")
                    throw new InvalidDataException("Not an Ogg Opus stream");
                _preSkip = packet[10] | (packet[11] << 8);
            }
            _headersLeft--;
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = _stream.Read(buffer, got, count - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }
    }
}
