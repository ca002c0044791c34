// Small working replacement for the maker's MelviRix.BlockFile assembly. The block file of a data
// file is kept here as separate files beside it: an entry is the data file's path with the
// entry's extension (Data.pts, Data.lvrt, ...). Objects are stored as JSON through
// Newtonsoft.Json, byte entries as they are.
using System.IO;
using MelviRix.Data.DataFileAccess;
using Newtonsoft.Json;

namespace MelviRix.BlockFile
{
    public static class BlockFileTool
    {
        /// <summary>
        /// Replace keeps lists that a constructor pre-fills from being read twice.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

        private static string openFile;

        public static bool WriteFile<T>(string path, T obj)
        {
            try
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(obj, jsonSettings));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static bool WriteFile(string path, byte[] data)
        {
            try
            {
                File.WriteAllBytes(path, data);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static bool IsFileExistByExtName(string path)
        {
            return File.Exists(path);
        }

        public static bool ReadFileByExtName<T>(string path, out T obj)
        {
            obj = default(T);
            try
            {
                obj = JsonConvert.DeserializeObject<T>(File.ReadAllText(path), jsonSettings);
            }
            catch (IOException)
            {
            }
            catch (JsonException)
            {
            }
            return obj != null;
        }

        public static bool ReadDataByExtName(string path, out byte[] data)
        {
            data = File.Exists(path) ? File.ReadAllBytes(path) : null;
            return data != null;
        }

        /// <summary>
        /// Opens the block file of an existing data file for FindFile; false when it does not exist.
        /// </summary>
        public static bool OpenExistFile(string path)
        {
            openFile = File.Exists(path) ? path : null;
            return openFile != null;
        }

        /// <summary>
        /// The open file's entry with the extension, or "" when it has none.
        /// </summary>
        public static string FindFile(string extName)
        {
            string path = openFile == null ? null : Path.ChangeExtension(openFile, extName);
            return path != null && File.Exists(path) ? path : "";
        }

        /// <summary>
        /// Entries are separate files that each write replaces whole, so no block has to be cut
        /// before writing.
        /// </summary>
        public static void PrepareWriteFrom(int blockNo)
        {
        }

        /// <summary>
        /// Every write is already on disk, so closing only forgets the open file.
        /// </summary>
        public static void Close(bool save)
        {
            openFile = null;
        }

        public static bool IsXVWDFFile(string path)
        {
            return PlainDataFile.IsPlainDataFile(path);
        }

        public static bool IsiPQWDFFile(string path)
        {
            return PlainDataFile.IsPlainDataFile(path);
        }
    }
}
