// Stand-in for Xamarin.Forms.Platform.Android's isolated storage: files under the app's data folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Paths are relative to AndroidHost.DataDirectory.
    /// </summary>
    internal class IsolatedStorageFile : IIsolatedStorageFile
    {
        private static string FullPath(string path) => Path.Combine(global::Android.AndroidHost.DataDirectory, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(FullPath(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(FullPath(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(FullPath(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(FullPath(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // Missing parent folders are created here before the file is opened. Isolated
            // storage's own OpenFile, which the Xamarin.Forms Android class wraps, fails when the
            // folder does not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath(path)));
            return Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access, share));
        }
    }
}
