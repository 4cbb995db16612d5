// Stand-in for the Windows Runtime stream types (Windows.Storage.Streams) and for the buffer
// extensions of System.Runtime.InteropServices.WindowsRuntime, over plain byte arrays and streams.
using System;
using System.IO;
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
        private readonly MemoryStream loaded = new MemoryStream();

        public DataReader(IRandomAccessStream stream) { input = ((RandomAccessStream)stream).Stream; }

        public async Task<uint> LoadAsync(uint count)
        {
            var bytes = new byte[count];
            int read = 0, n;
            while (read < count && (n = await input.ReadAsync(bytes, read, (int)count - read)) > 0)
                read += n;
            long position = loaded.Position;
            loaded.Seek(0, SeekOrigin.End);
            loaded.Write(bytes, 0, read);
            loaded.Position = position;
            return (uint)read;
        }

        public IBuffer ReadBuffer(uint length)
        {
            var bytes = new byte[length];
            if (loaded.Read(bytes, 0, (int)length) < length)
                throw new EndOfStreamException("Fewer bytes are loaded than asked for.");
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
