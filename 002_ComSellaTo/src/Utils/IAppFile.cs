/*
 * File and directory operations behind one interface, plus a free-space query. Reads and writes do
 * not return streams: callers pass a callback that works on the Stream or StreamWriter that the
 * implementation supplies for the given path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace Com.SellaTo.Utils
{
    public interface IAppFile
    {
        #region Directory
        bool DirectoryExists(string path);

        void CreateDirectory(string path);

        void CreateDirectoryIfNotExists(string path);

        void DeleteDirectory(string path);

        void DeleteDirectory(string path, bool recursive);

        IEnumerable<string> GetFilesIn(string path);

        IEnumerable<string> GetDirectoriesIn(string path);

        #endregion

        #region File

        void FileDelete(string path);

        bool FileExists(string path);

        void FileOpenRead(string path, Action<Stream> doStreamWork);

        void FileCreate(string path, Action<Stream> doStreamWork);

        void FileAppendText(string path, Action<StreamWriter> doStreamWriterWork);

        #endregion

        long GetFreeSpace();
    }
}
