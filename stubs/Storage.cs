// Small working replacement for XNA's save-game storage: the device is the folder SavedGames under
// the user's local application data, always connected, and a container is a subfolder of it.
using System;
using System.IO;
using Stubs;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The folder that holds the save-game containers.
    /// </summary>
    public sealed class StorageDevice
    {
        private readonly string path;

        private StorageDevice(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Always true: the folder is on this machine.
        /// </summary>
        public bool IsConnected { get { return true; } }

        /// <summary>
        /// Chooses the device at once; the result is already complete.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SavedGames");
            return CompletedResult.Complete(callback, state, new StorageDevice(folder));
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        /// <summary>
        /// Opens (creating it if needed) the container of that name; the result is already complete.
        /// </summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(path, displayName);
            Directory.CreateDirectory(folder);
            return CompletedResult.Complete(callback, state, new StorageContainer(folder));
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }
    }

    /// <summary>
    /// A folder of save files.
    /// </summary>
    public class StorageContainer : IDisposable
    {
        private readonly string path;

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(path, file));
        }

        /// <summary>
        /// Opens a file of the container as a FileStream.
        /// </summary>
        public Stream OpenFile(string file, FileMode mode)
        {
            return new FileStream(Path.Combine(path, file), mode);
        }

        /// <summary>
        /// Opens a file of the container as a FileStream.
        /// </summary>
        public Stream OpenFile(string file, FileMode mode, FileAccess access)
        {
            return new FileStream(Path.Combine(path, file), mode, access);
        }

        public void Dispose() { }
    }
}
