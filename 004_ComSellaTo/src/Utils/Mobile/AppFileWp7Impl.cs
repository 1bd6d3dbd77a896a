/*
 * Wraps the application's isolated storage for file and directory work, opening a fresh user store
 * for each call. Reading, creating, appending and deleting a file go through GetFileLock, which
 * lets one holder at a time per path within this instance, with paths compared regardless of case.
 * The existence checks, directory calls and listings take no lock. Stream work is handed to a
 * caller's callback, so the stream lives only for that call. Recursive directory deletion walks
 * subdirectories first, then files, then the directory itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using Com.SellaTo.Utils;
using System.Threading;
using System.Windows.Threading;

namespace Com.SellaTo.Utils.Mobile
{
    public class AppFileWp7Impl : IAppFile
    {
        /// <summary>
        /// Handle returned by GetFileLock; disposing it runs the release action, which removes the
        /// path's entry and wakes waiters.
        /// </summary>
        class FileLock : IDisposable
        {
            private readonly Action m_OnDispose;

            public string Path { get; private set; }

            public FileLock(string path, Action onDispose)
            {
                path.ThrowIfNull("path");
                onDispose.ThrowIfNull("onDispose");

                this.Path = path;
                this.m_OnDispose = onDispose;
            }

            public void Dispose()
            {
                this.m_OnDispose();
            }
        }

        private readonly object lock_m_FileLockMap = new object();
        /// <summary>
        /// Keyed by upper-cased path. An entry exists while a caller holds that path, and its event
        /// is set when the holder releases. Guarded by lock_m_FileLockMap.
        /// </summary>
        private readonly Dictionary<string, ManualResetEvent> m_FileLockMap
            = new Dictionary<string, ManualResetEvent>();

        public bool DirectoryExists(string path)
        {
            path.ThrowIfNull("path");

            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return userStore.DirectoryExists(path);
            }
        }

        public void CreateDirectory(string path)
        {
            path.ThrowIfNull("path");

            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                userStore.CreateDirectory(path);
            }
        }

        public void CreateDirectoryIfNotExists(string path)
        {
            path.ThrowIfNull("path");

            if (!DirectoryExists(path))
            {
                CreateDirectory(path);
            }
        }

        public void DeleteDirectory(string path)
        {
            path.ThrowIfNull("path");

            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                userStore.DeleteDirectory(path);
            }
        }

        public void DeleteDirectory(string path, bool recursive)
        {
            // Deletion goes depth first because the store removes only empty directories; a
            // missing path throws DirectoryNotFoundException once the listing is enumerated.
            if (!recursive)
            {
                this.DeleteDirectory(path);
                return;
            }
            else
            {
                //Create a list of all child directories
                foreach (var dir in GetDirectoriesIn(path))
                {
                    //Call DeleteDirectory recursively on the child directory.
                    this.DeleteDirectory(dir, true);
                }

                //Create a list of all files in current directory
                foreach (var filePath in GetFilesIn(path))
                {
                    // Going through FileDelete removes each file under its path lock.
                    this.FileDelete(filePath);
                }

                //And finally delete the current dir
                this.DeleteDirectory(path);
            }
        }

        /// <summary>
        /// As an iterator, this method runs its null and existence checks and opens the store only
        /// when enumeration starts, and the store stays open until enumeration ends. For example,
        /// path "data" with file "x.txt" yields "data\x.txt".
        /// </summary>
        public IEnumerable<string> GetFilesIn(string path)
        {
            path.ThrowIfNull("path");

            if (!this.DirectoryExists(path)) 
                throw new DirectoryNotFoundException(path);

            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Combining the path with "*" lists the names directly inside it; the store
                // returns bare names, so the path is put back in front.
                foreach (var fileName in userStore.GetFileNames(Path.Combine(path, "*")))
                {
                    yield return Path.Combine(path, fileName);
                }
            }
        }

        /// <summary>
        /// Uses the same lazy pattern as GetFilesIn, yielding full paths of immediate
        /// subdirectories only.
        /// </summary>
        public IEnumerable<string> GetDirectoriesIn(string path)
        {
            path.ThrowIfNull("path");

            if (!this.DirectoryExists(path))
                throw new DirectoryNotFoundException(path);

            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var dirName in userStore.GetDirectoryNames(Path.Combine(path, "*")))
                {
                    yield return Path.Combine(path, dirName);
                }
            }
        }

        public void FileDelete(string path)
        {
            path.ThrowIfNull("path");

            using (this.GetFileLock(path))
            {
                using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A missing file is not an error here.
                    if (userStore.FileExists(path))
                    {
                        userStore.DeleteFile(path);
                    }
                }
            }
        }

        public bool FileExists(string path)
        {
            path.ThrowIfNull("path");

            //没有对文件进行操作，不加锁
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return userStore.FileExists(path);
            }
        }

        /// <summary>
        /// The callback runs while this path's lock is held, so it must not call another locked
        /// method on the same path; that call would wait on this lock.
        /// </summary>
        public void FileOpenRead(string path, Action<Stream> doStreamWork)
        {
            path.ThrowIfNull("path");
            doStreamWork.ThrowIfNull("doStreamWork");

            using (this.GetFileLock(path))
            {
                using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream fileStream = userStore.OpenFile(path, FileMode.Open))
                    {
                        doStreamWork(fileStream);
                    }
                }
            }
        }

        public void FileCreate(string path, Action<Stream> doStreamWork)
        {
            path.ThrowIfNull("path");
            doStreamWork.ThrowIfNull("doStreamWork");

            using (this.GetFileLock(path))
            {
                using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    //创建并打开文件，自动创建目录层次
                    string dirPath = Path.GetDirectoryName(path);
                    if (!userStore.DirectoryExists(dirPath)) userStore.CreateDirectory(dirPath);

                    // FileMode.Create truncates an existing file, so the callback always writes
                    // into an empty file.
                    using (IsolatedStorageFileStream fileStream = userStore.OpenFile(path, FileMode.Create))
                    {
                        doStreamWork(fileStream);
                    }
                }
            }
        }

        public void FileAppendText(string path, Action<StreamWriter> doStreamWriterWork)
        {
            path.ThrowIfNull("path");
            doStreamWriterWork.ThrowIfNull("doStreamWriterWork");

            using (this.GetFileLock(path))
            {
                using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Append mode starts at the end and creates the file if it is missing;
                    // disposing the writer flushes its buffered text.
                    using (IsolatedStorageFileStream fileStream = userStore.OpenFile(path, FileMode.Append))
                    {
                        using (StreamWriter fileWriter = new StreamWriter(fileStream))
                        {
                            doStreamWriterWork(fileWriter);
                        }
                    }
                }
            }
        }

        public long GetFreeSpace()
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Bytes left in the application's storage quota.
                return userStore.AvailableFreeSpace;
            }
        }

        /// <summary>
        /// Blocks until no one holds the path, then registers a new unset event and returns a
        /// FileLock whose Dispose removes the entry and sets that event. Upper-casing means "A.txt"
        /// and "a.txt" share one lock. The lock is not reentrant.
        /// </summary>
        private FileLock GetFileLock(string path)
        {
            path.ThrowIfNull("path");

            string pathUpper = path.ToUpperInvariant();

            while (true)
            {
                ManualResetEvent mre;

                bool isHeld;
                // The lookup happens under the map lock, but the wait happens outside it, so the
                // holder can take the map lock to release.
                lock (this.lock_m_FileLockMap) isHeld = this.m_FileLockMap.TryGetValue(pathUpper, out mre);
                if (isHeld)
                {
                    mre.WaitOne();
                }

                lock (this.lock_m_FileLockMap)
                {
                    // Between waking and this check, another waiter may have claimed the path; if
                    // so, the loop goes back and waits on that waiter's event.
                    if (this.m_FileLockMap.ContainsKey(pathUpper)) continue;

                    ManualResetEvent releasedMre = new ManualResetEvent(false);
                    this.m_FileLockMap[pathUpper] = releasedMre;

                    return new FileLock(path, () =>
                    {
                        lock (this.lock_m_FileLockMap)
                        {
                            this.m_FileLockMap.Remove(pathUpper);
                            // The entry is removed before the event is set, so woken waiters find
                            // the path free unless a new holder claimed it first.
                            releasedMre.Set();
                        }
                    });
                }
            }
        }
    }
}
