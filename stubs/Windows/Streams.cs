// Stand-in for the Windows Runtime stream types (Windows.Storage.Streams) and for the buffer
// extensions of System.Runtime.InteropServices.WindowsRuntime, over plain byte arrays and streams.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    /// <summary>A block of bytes.</summary>
    public interface IBuffer
    {
        byte[] Bytes { get; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        public ByteBuffer(byte[] bytes) { Bytes = bytes; }

        public byte[] Bytes { get; }
    }

    public interface IRandomAccessStream : IDisposable
    {
        ulong Size { get; }

        void Seek(ulong position);
    }

    internal sealed class RandomAccessStream : IRandomAccessStream
    {
        public RandomAccessStream(Stream stream) { Stream = stream; }

        public Stream Stream { get; }

        public ulong Size => (ulong)Stream.Length;

        public void Seek(ulong position) { Stream.Position = (long)position; }

        public void Dispose() { Stream.Dispose(); }
    }

    /// <summary>Reads bytes from a stream: LoadAsync brings them in, ReadBuffer hands them out in order.</summary>
    public sealed class DataReader : IDisposable
    {
        private readonly Stream input;
        private readonly List<byte> loaded = new List<byte>();

        public DataReader(IRandomAccessStream stream) { input = ((RandomAccessStream)stream).Stream; }

        public async Task<uint> LoadAsync(uint count)
        {
            var bytes = new byte[count];
            int read = 0, n;
            while (read < count && (n = await input.ReadAsync(bytes, read, (int)count - read)) > 0)
                read += n;
            loaded.AddRange(bytes.Take(read));
            return (uint)read;
        }

        public IBuffer ReadBuffer(uint length)
        {
            if (loaded.Count < length)
                throw new EndOfStreamException("Fewer bytes are loaded than asked for.");
            var bytes = loaded.GetRange(0, (int)length).ToArray();
            loaded.RemoveRange(0, (int)length);
            return new ByteBuffer(bytes);
        }

        public void Dispose() { input.Dispose(); }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        /// <summary>A fixed-size writable stream over the buffer's own bytes.</summary>
        public static Stream AsStream(this IBuffer source) => new MemoryStream(source.Bytes, true);

        public static byte[] ToArray(this IBuffer source) => (byte[])source.Bytes.Clone();
    }
}
