/*
 * Keeps byte payloads as numbered ".mon" files in a "_data" folder beside the entry assembly, so
 * they can be read back later in creation order. One shared instance tracks, per key, how many
 * files it holds and the next number to try in a name. SaveFile and ReadFile lock on the interned
 * key string, so operations on the same key run one at a time. Calls that touch the key dictionary
 * also take fileNumbersLock. A caller lists pending files with GetFiles and passes each to
 * ReadFile, which returns the bytes and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace ObdaDor.Utils
{
    public class FileBackUp
    {
        public const char FILE_NAME_DELIMITER = '_';
        public const string FILE_TYPE = ".mon";
        private readonly string FolderPath;
        private readonly DirectoryInfo hdDirectory;
        private static FileBackUp _instance = null;
        /// <summary>
        /// Maps each key to its FileNumbers: Count is the number of files held for the key, and
        /// LastNumber is the next number tried in a file name. GetFileNumbers adds entries, and
        /// ReadFile removes an entry once its Count reaches zero.
        /// </summary>
        private Dictionary<string, FileNumbers> fileKeyNumOfCount = null;
        public bool FileExists
        {
            // Sums Count over all keys and returns true only when the sum is above zero. If
            // entries exist but sum to zero or less, they are all dropped. Any exception is logged
            // and yields false.
            get
            {
                Boolean exists = false;
                try
                {

                    lock (fileNumbersLock)
                    {
                        if (fileKeyNumOfCount.Count > 0)
                        {
                            int total = 0;
                            foreach (var keyAndCount in fileKeyNumOfCount)
                            {
                                Logger.WriteInfo("fileKeyNumOfCount", 0, "fileKeyNumOfCount -" + keyAndCount.Value.Count, null);
                                total = total + keyAndCount.Value.Count;
                            }
                            if (total <= 0)
                            {
                                fileKeyNumOfCount.Clear();
                                Logger.WriteInfo("fileKeyNumOfCount", 0, "fileKeyNumOfCount Total-" + fileKeyNumOfCount.Count, null);
                            }
                            else
                                exists = true;
                        }
                    }
                }
                catch (Exception ee)
                {
                    Logger.WriteInfo("FileBackUp.FileExists", 0, "FileBackUp", ee);

                }
                return exists;
            }
        }
        public int FileExistsCount
        {
            // Returns the number of keys being tracked, not the number of files.
            get
            {
                return fileKeyNumOfCount.Count;
            }
            // Only zero has an effect, clearing every key. Any other value is ignored.
            set
            {
                if (value == 0)
                    fileKeyNumOfCount.Clear();
            }
        }

        public bool FileBackUpRun
        {
            get
            {
                return _FileBackUpRun;
            }
            set
            {
                _FileBackUpRun = value;
            }
        }
        public static FileBackUp Instance
        {
            get
            {
                // Created lazily on first access.
                if (_instance == null)
                    _instance = new FileBackUp();

                return _instance;
            }
        }
        private object fileNumbersLock = new object();
        private bool _FileBackUpRun = false;

        private FileBackUp()
        {
            fileKeyNumOfCount = new Dictionary<string, FileNumbers>();
            // For example, an entry assembly in C:\App stores its files under C:\App\_data.
            FolderPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\_data";
            if (FolderPath.Length > 0 && !Directory.Exists(FolderPath))
                Directory.CreateDirectory(FolderPath);
            hdDirectory = new DirectoryInfo(FolderPath);
        }
        public void SaveFile(byte[] data, string fileName)
        {
            // If the key's lock is not taken within 3 seconds, nothing is saved and an error is
            // logged.
            if (Monitor.TryEnter(string.Intern(fileName), 3000))
            {
                // Creates the key's entry on first use.
                FileNumbers fileNumbers = GetFileNumbers(fileName);
                try
                {
                    // At the cap the oldest file for the key is deleted first, making room for the
                    // passed data.
                    if (fileNumbers.Count == 1800)
                    {
                        //File names limit is 1800
                        var oldestFirst = from p in hdDirectory.GetFiles(fileName + "*.*") orderby p.CreationTime select p;
                        var files = oldestFirst.ToArray();
                        if (files.Length > 0)
                        {
                            files[0].Delete();
                            fileNumbers.Count--;
                        }
                    }
                    // If the cap was hit but no matching file was found to delete, Count stays at
                    // 1800 and the data is not written.
                    if (fileNumbers.Count < 1800)
                    {
                        // Files are named {key}_{LastNumber}.mon, and LastNumber only ever goes up
                        // here, past the files an earlier run left, so names are not reused.
                        while (File.Exists(FolderPath + @"\" + fileName + FILE_NAME_DELIMITER + fileNumbers.LastNumber + FILE_TYPE))
                            fileNumbers.LastNumber++;
                        using (FileStream fileStream = new FileStream(FolderPath + @"\" + fileName + FILE_NAME_DELIMITER + fileNumbers.LastNumber + FILE_TYPE, FileMode.Create, FileAccess.Write))
                        {
                            fileStream.Write(data, 0, data.Length);
                            fileStream.Close();
                        }

                        // Both counters move only after a successful write. For example, after
                        // cpu_7.mon is written, LastNumber is 8 for the next save.
                        fileNumbers.Count++;
                        fileNumbers.LastNumber++;
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteError("ObdaDor.Utils.FileBackUp", 0, "Failed to SaveFile - " + fileName, e);
                }
                finally
                {
                    Monitor.Exit(string.Intern(fileName));
                }
            }
            else
                Logger.WriteError("ObdaDor.Utils.FileBackUp", 0, "Failed to SaveFile, the key is locked - " + fileName);
        }
        public bool ReadFile(FileInfo fileInfo, out byte[] data)
        {
            bool hasReadSuccefully = true;
            // The key is the name without the number and the extension, so "cpu_5.mon" gives "cpu".
            string filename = fileInfo.Name.Replace(FILE_TYPE, string.Empty);
            string key = string.Intern(filename.Substring(0, filename.LastIndexOf(FILE_NAME_DELIMITER)));
            data = null;
            // This is the same interned string SaveFile locks on, so a read and a save of one key
            // cannot overlap.
            if (Monitor.TryEnter(key, 3000))
            {
                FileNumbers fileNumbers = GetFileNumbers(key);
                try
                {
                    try
                    {
                        // The path is rebuilt from FolderPath and the name, rather than taken from
                        // fileInfo's own directory.
                        data = File.ReadAllBytes(FolderPath + "\\" + filename + FILE_TYPE);

                    }
                    catch (Exception e)
                    {
                        hasReadSuccefully = false;
                        Logger.WriteError("ObdaDor.Utils.FileBackUp", 0, "Failed to ReadFile - " + fileInfo.Name, e);

                    }
                }
                finally
                {
                    // Runs even when the read failed, so the file is removed and the count
                    // decremented either way. The file is never handed out a second time.
                    fileInfo.Delete();

                    fileNumbers.Count--;

                    // The entry is removed under the dictionary lock, so FileExists never sees it
                    // part-way through removal.
                    lock (fileNumbersLock)
                        if (fileNumbers.Count == 0)
                            fileKeyNumOfCount.Remove(key);

                    Monitor.Exit(key);
                }
            }
            return hasReadSuccefully;
        }
        public FileInfo[] GetFiles()
        {

            // Lists files for all keys together, ordered oldest first by creation time, for
            // draining in the order they were saved.
            var oldestFirst = from p in hdDirectory.GetFiles("*" + FILE_TYPE)
                              orderby p.CreationTime
                              select p;
            return oldestFirst.ToArray();

        }
        private FileNumbers GetFileNumbers(string fileName)
        {
            // Lookup and insert happen under one lock, so two threads asking for a new key get the
            // same FileNumbers object.
            lock (fileNumbersLock)
            {
                if (!fileKeyNumOfCount.ContainsKey(fileName))
                {
                    fileKeyNumOfCount.Add(fileName, new FileNumbers());
                }

                return fileKeyNumOfCount[fileName];
            }
        }
    }
}
