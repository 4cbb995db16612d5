// Stand-in for the Windows Runtime storage types (Windows.Storage) over plain System.IO.
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public sealed class StorageFile
    {
        internal readonly string FullPath;

        private StorageFile(string path) { FullPath = path; }

        public static Task<StorageFile> GetFileFromPathAsync(string path)
        {
            // Throws at the call rather than from the returned task, unlike Windows, where a
            // missing file shows up when the operation is awaited.
            if (!File.Exists(path))
                throw new FileNotFoundException("No such file.", path);
            return Task.FromResult(new StorageFile(path));
        }

        internal static StorageFile Create(string path)
        {
            new FileStream(path, FileMode.CreateNew).Dispose();
            return new StorageFile(path);
        }

        public Task<IRandomAccessStream> OpenReadAsync() =>
            Task.FromResult<IRandomAccessStream>(new RandomAccessStream(File.OpenRead(FullPath)));
    }

    public sealed class StorageFolder
    {
        private readonly string fullPath;

        private StorageFolder(string path) { fullPath = path; }

        public static Task<StorageFolder> GetFolderFromPathAsync(string path)
        {
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException("No such folder: " + path);
            return Task.FromResult(new StorageFolder(path));
        }

        /// <summary>Fails when a file of that name already exists.</summary>
        public Task<StorageFile> CreateFileAsync(string desiredName) =>
            Task.FromResult(StorageFile.Create(Path.Combine(fullPath, desiredName)));
    }

    public static class FileIO
    {
        public static Task WriteBufferAsync(StorageFile file, IBuffer buffer)
        {
            File.WriteAllBytes(file.FullPath, buffer.ToArray());
            return Task.CompletedTask;
        }
    }
}
