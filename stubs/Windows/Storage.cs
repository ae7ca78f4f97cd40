/*
 * Stand-in for the Windows Runtime's Windows.Storage, which does not exist on Linux. The app's
 * local folder is LocalState under the current directory, made when missing; its local settings
 * are kept in LocalSettings.json beside it, saved on every change and loaded again at start, each
 * value keeping its type (int, bool, string). Paths may use Windows backslashes. Each call does
 * its work at once and hands back a finished Task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        ReplaceExisting,
        OpenIfExists
    }

    public enum FileAccessMode
    {
        Read,
        ReadWrite
    }

    public enum StorageDeleteOption
    {
        Default,
        PermanentDelete
    }

    /// <summary>
    /// The app's data stores: its local folder and its local settings.
    /// </summary>
    public sealed class ApplicationData
    {
        private ApplicationData()
        {
            string current = Directory.GetCurrentDirectory();
            this.LocalFolder = new StorageFolder(Directory.CreateDirectory(Path.Combine(current, "LocalState")).FullName);
            this.LocalSettings = new ApplicationDataContainer(Path.Combine(current, "LocalSettings.json"));
        }

        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; }

        public ApplicationDataContainer LocalSettings { get; }
    }

    /// <summary>
    /// A settings container.
    /// </summary>
    public sealed class ApplicationDataContainer
    {
        internal ApplicationDataContainer(string path)
        {
            this.Values = new ApplicationDataContainerSettings(path);
        }

        public ApplicationDataContainerSettings Values { get; }
    }

    /// <summary>
    /// The settings by key, written to their file on every change.
    /// </summary>
    public sealed class ApplicationDataContainerSettings
    {
        private readonly string _path;

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal ApplicationDataContainerSettings(string path)
        {
            this._path = path;
            if (File.Exists(path))
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    foreach (JsonProperty setting in document.RootElement.EnumerateObject())
                    {
                        this._values[setting.Name] = setting.Value.ValueKind switch
                        {
                            JsonValueKind.Number => setting.Value.GetInt32(),
                            JsonValueKind.True or JsonValueKind.False => setting.Value.GetBoolean(),
                            _ => setting.Value.GetString()
                        };
                    }
                }
            }
        }

        public bool ContainsKey(string key)
        {
            lock (this._values)
            {
                return this._values.ContainsKey(key);
            }
        }

        /// <summary>
        /// Reading a key that is not there throws KeyNotFoundException.
        /// </summary>
        public object this[string key]
        {
            get
            {
                lock (this._values)
                {
                    return this._values[key];
                }
            }
            set
            {
                lock (this._values)
                {
                    this._values[key] = value;
                    File.WriteAllText(this._path, JsonSerializer.Serialize(this._values));
                }
            }
        }
    }

    /// <summary>
    /// A folder on disk.
    /// </summary>
    public sealed class StorageFolder
    {
        private readonly string _path;

        internal StorageFolder(string path)
        {
            this._path = path;
        }

        /// <summary>
        /// Makes the folder, or opens it when it is there.
        /// </summary>
        public Task<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption options)
        {
            return Task.FromResult(new StorageFolder(Directory.CreateDirectory(this.PathOf(desiredName)).FullName));
        }

        public Task<StorageFolder> GetFolderAsync(string name)
        {
            string path = this.PathOf(name);
            if (!Directory.Exists(path))
            {
                return Task.FromException<StorageFolder>(new FileNotFoundException("No such folder.", path));
            }
            return Task.FromResult(new StorageFolder(path));
        }

        public Task<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            IReadOnlyList<StorageFile> files = Directory.GetFiles(this._path).Select(path => new StorageFile(path)).ToList();
            return Task.FromResult(files);
        }

        public Task<StorageFile> GetFileAsync(string name)
        {
            string path = this.PathOf(name);
            if (!File.Exists(path))
            {
                return Task.FromException<StorageFile>(new FileNotFoundException("No such file.", path));
            }
            return Task.FromResult(new StorageFile(path));
        }

        /// <summary>
        /// Makes the file; ReplaceExisting empties one that is there, OpenIfExists keeps it.
        /// </summary>
        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            string path = this.PathOf(desiredName);
            File.Open(path, options == CreationCollisionOption.ReplaceExisting ? FileMode.Create : FileMode.OpenOrCreate).Dispose();
            return Task.FromResult(new StorageFile(path));
        }

        private string PathOf(string name)
        {
            return Path.Combine(this._path, name.Replace('\\', Path.DirectorySeparatorChar));
        }
    }

    /// <summary>
    /// A file on disk.
    /// </summary>
    public sealed class StorageFile
    {
        private readonly string _path;

        internal StorageFile(string path)
        {
            this._path = path;
        }

        /// <summary>
        /// The file's name without its extension.
        /// </summary>
        public string DisplayName
        {
            get { return Path.GetFileNameWithoutExtension(this._path); }
        }

        public Task<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            FileStream stream = accessMode == FileAccessMode.Read
                ? new FileStream(this._path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                : new FileStream(this._path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            return Task.FromResult<IRandomAccessStream>(new RandomAccessStream(stream));
        }

        public Task DeleteAsync(StorageDeleteOption option)
        {
            File.Delete(this._path);
            return Task.CompletedTask;
        }
    }
}

namespace Windows.Storage.Streams
{
    /// <summary>
    /// An open file.
    /// </summary>
    public interface IRandomAccessStream
    {
    }

    internal sealed class RandomAccessStream : IRandomAccessStream
    {
        internal RandomAccessStream(Stream stream)
        {
            this.Stream = stream;
        }

        internal Stream Stream { get; }
    }

    /// <summary>
    /// Hands an open file on as a .NET Stream.
    /// </summary>
    public static class RandomAccessStreamExtensions
    {
        public static Stream AsStreamForRead(this IRandomAccessStream stream)
        {
            return ((RandomAccessStream)stream).Stream;
        }

        public static Stream AsStreamForWrite(this IRandomAccessStream stream)
        {
            return ((RandomAccessStream)stream).Stream;
        }
    }

    /// <summary>
    /// A block of bytes.
    /// </summary>
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class Buffer : IBuffer
    {
        internal Buffer(byte[] bytes)
        {
            this.Bytes = bytes;
        }

        internal byte[] Bytes { get; }

        public uint Length
        {
            get { return (uint)this.Bytes.Length; }
        }
    }

    /// <summary>
    /// Reads bytes from a buffer in order.
    /// </summary>
    public sealed class DataReader
    {
        private readonly byte[] _bytes;

        private int _position;

        private DataReader(byte[] bytes)
        {
            this._bytes = bytes;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            return new DataReader(((Buffer)buffer).Bytes);
        }

        /// <summary>
        /// Fills the array with the next bytes.
        /// </summary>
        public void ReadBytes(byte[] value)
        {
            Array.Copy(this._bytes, this._position, value, 0, value.Length);
            this._position += value.Length;
        }
    }
}
