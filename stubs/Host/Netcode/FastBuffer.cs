// Stands in for Unity Netcode's FastBufferWriter / FastBufferReader (unmanaged values written
// little-endian one after another, bounded by the writer's size) and Unity.Collections.Allocator.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid,
        None,
        Temp,
        TempJob,
        Persistent
    }
}

namespace Unity.Netcode
{
    /// <summary>A struct over shared state, as the real one is over native memory, so copies write to one buffer.</summary>
    public partial struct FastBufferWriter : IDisposable
    {
        /// <summary>What one unfragmented message may carry.</summary>
        internal const int PacketBytes = 1300;

        private sealed class State
        {
            public byte[] Buffer;
            public int MaxSize;
            public int Length;
        }

        private readonly State _s;

        public int Length { get { return _s.Length; } }

        public FastBufferWriter(int size, Unity.Collections.Allocator allocator, int maxSize = -1)
        {
            // The allocator is ignored and a managed array is used instead; Netcode allocates
            // native memory from that allocator.
            _s = new State { Buffer = new byte[size], MaxSize = maxSize < size ? size : maxSize };
        }

        public void WriteValueSafe<T>(in T value) where T : unmanaged
        {
            int n = Unsafe.SizeOf<T>();
            Reserve(n);
            T copy = value;
            MemoryMarshal.Write(_s.Buffer.AsSpan(_s.Length), in copy);
            _s.Length += n;
        }

        public void WriteBytesSafe(byte[] value, int size = -1, int offset = 0)
        {
            int n = size < 0 ? value.Length : size;
            Reserve(n);
            Buffer.BlockCopy(value, offset, _s.Buffer, _s.Length, n);
            _s.Length += n;
        }

        private void Reserve(int n)
        {
            if (_s.Buffer == null) throw new ObjectDisposedException("FastBufferWriter");
            if (_s.Length + n > _s.MaxSize) throw new OverflowException("Writing past the end of the buffer");
            if (_s.Length + n > _s.Buffer.Length) Array.Resize(ref _s.Buffer, Math.Min(_s.MaxSize, Math.Max(_s.Length + n, _s.Buffer.Length * 2)));
        }

        public byte[] ToArray()
        {
            byte[] copy = new byte[_s.Length];
            Buffer.BlockCopy(_s.Buffer, 0, copy, 0, _s.Length);
            return copy;
        }

        public void Dispose()
        {
            _s.Buffer = null;
        }
    }

    public partial struct FastBufferReader : IDisposable
    {
        private readonly byte[] _buffer;

        private int _position;

        internal FastBufferReader(byte[] bytes)
        {
            // The array is kept, not copied, so later changes to it show up in reads, and Dispose
            // frees nothing; Netcode's reader copies the bytes into its own allocation and frees
            // that on Dispose.
            _buffer = bytes;
            _position = 0;
        }

        public void ReadValueSafe<T>(out T value) where T : unmanaged
        {
            int n = Unsafe.SizeOf<T>();
            Check(n);
            value = MemoryMarshal.Read<T>(_buffer.AsSpan(_position));
            _position += n;
        }

        public void ReadBytesSafe(ref byte[] value, int size, int offset = 0)
        {
            Check(size);
            Buffer.BlockCopy(_buffer, _position, value, offset, size);
            _position += size;
        }

        private void Check(int n)
        {
            if (_position + n > _buffer.Length) throw new OverflowException("Reading past the end of the buffer");
        }

        public void Dispose()
        {
        }
    }
}
