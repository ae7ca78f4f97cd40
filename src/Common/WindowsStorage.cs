/*
 * Keeps app data as files in the app's local folder and turns them to and from ICustomSerializable
 * objects. Reads go through Get, GetAll or GetBinaryData, which build a "path\fileName" name, open
 * the file and pass the stream to GetObject. GetObject makes an empty T and has it read itself
 * from a CustomBinaryReader. Saves and deletes each wait on their own static semaphore, so saves
 * run one at a time and deletes run one at a time. Most read, save and delete failures are logged
 * or returned as null or default rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

namespace SoltaRel.Common
{
    /// <summary>
    /// All state sits in one static instance built when the class is first used, and every public
    /// member is static.
    /// </summary>
    internal class WindowsStorage
    {
        #region Constructor

        private WindowsStorage()
        {
            // Every path in this class is relative to this folder, except in GetAllFileNames,
            // which looks up LocalFolder again.
            this.FileSystem = ApplicationData.Current.LocalFolder;
        }

        #endregion

        #region Private Members

        private const bool MaskExceptions = true;

        private StorageFolder FileSystem { get; set; }

        /// <summary>
        /// Built once, and only through the private constructor.
        /// </summary>
        private static WindowsStorage _instance = new WindowsStorage();

        /// <summary>
        /// One count for the whole app, so two Save calls never write at the same time, even when
        /// they target different files.
        /// </summary>
        private static SemaphoreSlim m_savelock = new SemaphoreSlim(1);

        /// <summary>
        /// Kept apart from m_savelock because Save calls Delete while it holds the save lock. One
        /// shared semaphore of count 1 would block that call forever.
        /// </summary>
        private static SemaphoreSlim m_deletelock = new SemaphoreSlim(1);

        #endregion

        #region Create Storage Method

        /// <summary>
        /// async void, so callers cannot await the folder being made and may reach it before it
        /// exists. OpenIfExists leaves an existing folder as it is.
        /// </summary>
        public static async void CreateDirectoryIfNotFound(string path)
        {
            Debugger.Log("Create Directory if not present:" + path);
            await WindowsStorage._instance.FileSystem.CreateFolderAsync(path, CreationCollisionOption.OpenIfExists);
        }

        #endregion

        #region Get Methods

        /// <summary>
        /// Returns DisplayName values that start with filePrefix, sorted with the default string
        /// comparer. For example, "log2", "log10" and "log1" come back as log1, log10, log2. A
        /// folder with no files gives an empty array, not null.
        /// </summary>
        public static async Task<string[]> GetAllFileNames(string path, string filePrefix)
        {
            StorageFolder folder = ApplicationData.Current.LocalFolder;
            folder = await folder.GetFolderAsync(path);

            if (folder == null)
            {
                return null;
            }
            IReadOnlyList<StorageFile> source = await folder.GetFilesAsync();
            if (source.Count == 0)
            {
                return new string[0];
            }
            List<string> list = new List<string>();
            foreach (StorageFile item in source)
            {
                list.Add(item.DisplayName);
            }
            // The filter runs after the full listing, so every file in the folder is enumerated
            // first.
            string[] result = (from fileName in list where fileName.StartsWith(filePrefix) select fileName).OrderBy(x => x).ToArray();
            Debugger.Log("GetAllFileNames. Count:" + result.Length + ". Files:" + string.Join(",", result));
            return result;
        }

        /// <summary>
        /// Joins the names as path + "\" + fileName when path is not null. For example, "logs" and
        /// "a" become "logs\a". Returns default(T) when the stream is missing or GetObject fails.
        /// </summary>
        public static async Task<T> Get<T>(string path, string fileName) where T : ICustomSerializable
        {
            if (path != null)
            {
                fileName = path + "\\" + fileName;
            }
            StorageFile file = await WindowsStorage._instance.FileSystem.GetFileAsync(fileName);
            T obj;
            if (file == null)
            {
                obj = default(T);
            }
            else
            {
                IRandomAccessStream readStream = await file.OpenAsync(FileAccessMode.Read);
                Stream stream = readStream.AsStreamForRead();
                try
                {
                    if (stream == null)
                    {
                        obj = default(T);
                    }
                    else
                    {
                        obj = WindowsStorage.GetObject<T>(stream);
                    }
                }
                finally
                {
                    // Disposes the stream whether GetObject returns or throws.
                    stream?.Dispose();
                }
            }
            return obj;
        }

        /// <summary>
        /// Loads each matching file in sorted order, one after another. Entries that come back null
        /// are skipped, so a file that cannot be read just leaves a gap in the list.
        /// </summary>
        public static async Task<List<T>> GetAll<T>(string path, string filePrefix) where T : ICustomSerializable
        {
            List<T> backUpLog = new List<T>();
            string[] fileNames = await WindowsStorage.GetAllFileNames(path, filePrefix);
            // GetAllFileNames never returns an empty result as null here, because it returns an
            // empty array when there are no files.
            foreach (var fileName in fileNames)
            {
                T item = await WindowsStorage.Get<T>(path, fileName);
                if (item != null)
                {
                    backUpLog.Add(item);
                }
            }
            return backUpLog;
        }

        public static Task<byte[]> GetBinaryData(string fileName)
        {
            return WindowsStorage.GetBinaryData(null, fileName);
        }

        /// <summary>
        /// Returns every byte of the file, or null when the file is not found.
        /// </summary>
        public static async Task<byte[]> GetBinaryData(string path, string fileName)
        {
            byte[] result;
            try
            {
                if (path != null)
                {
                    fileName = path + "\\" + fileName;
                }
                StorageFile file = await WindowsStorage._instance.FileSystem.GetFileAsync(fileName);
                if (file == null)
                {
                    result = null;
                }
                else
                {
                    IRandomAccessStream readStream = await file.OpenAsync(FileAccessMode.Read);
                    Stream stream = readStream.AsStreamForRead();
                    try
                    {
                        if (stream == null)
                        {
                            result = null;
                        }
                        else
                        {
                            BinaryReader binaryReader = new BinaryReader(stream);
                            try
                            {
                                // Reads the whole stream in one call. The long length is cast to
                                // int, so the file must fit in a single array.
                                result = binaryReader.ReadBytes((int)stream.Length);
                            }
                            finally
                            {
                                binaryReader?.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        stream?.Dispose();
                    }
                }
            }
            catch (FileNotFoundException)
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Uses GetObject on bytes already in memory, for example the result of GetBinaryData.
        /// </summary>
        public static T ConvertBinaryData<T>(byte[] bytes) where T : ICustomSerializable
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                return WindowsStorage.GetObject<T>(stream);
            }
        }

        /// <summary>
        /// T needs a public parameterless constructor. If it has none, the CreateInstance call
        /// throws and ends in the catch below like any other read error.
        /// </summary>
        private static T GetObject<T>(Stream stream) where T : ICustomSerializable
        {
            T result;
            if (stream == null)
            {
                result = default(T);
            }
            else
            {
                try
                {
                    T val = Activator.CreateInstance<T>();
                    CustomBinaryReader customBinaryReader = new CustomBinaryReader(stream);
                    val.Read(customBinaryReader);
                    result = val;
                }
                catch (Exception ex)
                {
                    Debugger.Log(Debugger.LogLevel.Error, "Failed to deserialize object. Mask exception and proceed. " + ex.StackTrace);
                    result = default(T);
                }
            }
            return result;
        }

        #endregion

        #region Save Methods
        /// <summary>
        /// Passes a null path, so fileName is used as it stands under the local folder.
        /// </summary>
        public static void Save(string fileName, ICustomSerializable obj)
        {
            WindowsStorage.Save(null, fileName, obj);
        }

        /// <summary>
        /// async void, so the call returns before the write ends and errors are only logged. A null
        /// obj deletes the file instead of writing it.
        /// </summary>
        public static async void Save(string path, string fileName, ICustomSerializable obj)
        {
            Debugger.Log("Save. FileName:" + fileName + ". Path:" + path);
            // An empty path is treated like null here, while the Get methods only skip null.
            if (!string.IsNullOrEmpty(path))
            {
                fileName = path + "\\" + fileName;
            }
            await WindowsStorage.m_savelock.WaitAsync();
            try
            {
                if (obj == null)
                {
                    await WindowsStorage.Delete(fileName);
                }
                else
                {
                    // ReplaceExisting means a new save overwrites the whole earlier file.
                    StorageFile file = await WindowsStorage._instance.FileSystem.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                    IRandomAccessStream writeStream = await file.OpenAsync(FileAccessMode.ReadWrite);
                    Stream stream = writeStream.AsStreamForWrite();
                    try
                    {
                        CustomBinaryWriter customBinaryWriter = new CustomBinaryWriter(stream);
                        obj.Write(customBinaryWriter);
                    }
                    finally
                    {
                        // Disposing the stream is what finishes the write, so it runs even if
                        // Write throws part way.
                        stream?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Debugger.Log(Debugger.LogLevel.Error, "Failed to save object. Mask exception and proceed. " + ex.StackTrace);
            }
            finally
            {
                WindowsStorage.m_savelock.Release();
            }
        }

        #endregion

        #region Delete Methods

        /// <summary>
        /// Deleting a file that does not exist does nothing, because GetFileIfExistsAsync returns
        /// null for it.
        /// </summary>
        public static async Task Delete(string path, string fileName)
        {
            Debugger.Log("Delete. FileName:" + fileName + ". Path:" + path);
            if (!string.IsNullOrEmpty(path))
            {
                fileName = path + "\\" + fileName;
            }
            await WindowsStorage.m_deletelock.WaitAsync();
            try
            {
                StorageFolder folder = WindowsStorage._instance.FileSystem;
                StorageFile file = await WindowsStorage._instance.GetFileIfExistsAsync(folder, fileName);
                if (file != null)
                {
                    await file.DeleteAsync(StorageDeleteOption.PermanentDelete);
                }
            }
            catch (Exception ex)
            {
                Debugger.Log(Debugger.LogLevel.Error, "Failed to delete object. Mask exception and proceed. " + ex.StackTrace);
            }
            finally
            {
                WindowsStorage.m_deletelock.Release();
            }
        }

        /// <summary>
        /// Any failure to open the file, not only a missing one, is taken to mean the file does not
        /// exist.
        /// </summary>
        private async Task<StorageFile> GetFileIfExistsAsync(StorageFolder folder, string fileName)
        {
            try
            {
                return await folder.GetFileAsync(fileName);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Passes a null path, so Save's already joined name goes through unchanged.
        /// </summary>
        public static async Task Delete(string fileName)
        {
            await WindowsStorage.Delete(null, fileName);
        }

        #endregion
    }

}
