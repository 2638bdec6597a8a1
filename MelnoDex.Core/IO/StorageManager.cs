/*
 * Wraps System.IO file and directory calls so that no exception ever leaves them: each failure is
 * caught and dropped, void methods simply return, and value-returning ones give back false, null
 * or default(TRes). Most methods run under one private lock held per instance, so calls through
 * the same StorageManager never overlap, while other instances or direct System.IO calls are not
 * held back. The OpenFileAndDo and OpenFileAndGet overloads open a stream, hand it to a callback
 * inside the lock, and dispose it afterwards. CleanUpAndDeleteDirectory, GetDirectoryNames and
 * GetFileNames run without the lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelnoDex.Core.IO
{
    public class StorageManager
    {
        /// <summary>
        /// Without overwrite, File.Copy throws when the destination exists, so an existing target
        /// is left as it is and the call returns with no sign of it.
        /// </summary>
        public void CopyFile(string sourceFileName, string destinationFileName)
        {
            lock (lockObject)
            {
                try
                {
                    File.Copy(sourceFileName, destinationFileName);
                }
                catch
                {
                }
            }
        }

        public void CopyFile(string sourceFileName, string destinationFileName, bool overwrite)
        {
            lock (lockObject)
            {
                try
                {
                    File.Copy(sourceFileName, destinationFileName, overwrite);
                }
                catch
                {
                }
            }
        }

        public void CreateDirectory(string dir)
        {
            lock (lockObject)
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// FileMode.CreateNew treats an existing file as an error, so null means either that the
        /// file already exists or that opening failed for another reason. The open stream belongs
        /// to the caller, who must dispose it; the lock covers only its creation, not later reads
        /// or writes.
        /// </summary>
        public FileStream CreateFile(string path)
        {
            lock (lockObject)
            {
                try
                {
                    return new FileStream(path, FileMode.CreateNew);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The true flag removes the contents too; a missing directory throws inside and is
        /// ignored.
        /// </summary>
        public void DeleteDirectory(string dir)
        {
            lock (lockObject)
            {
                try
                {
                    Directory.Delete(dir, true);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Removes a tree bottom-up: subdirectories through recursion, then files, then the emptied
        /// directory. ToArray snapshots each listing before anything is deleted from it. Each
        /// recursive call swallows its own failure, so one undeletable file keeps its folder and
        /// every ancestor from being removed, and those outer deletes fail quietly too.
        /// </summary>
        public void CleanUpAndDeleteDirectory(string dir)
        {
            try
            {
                var dirInfo = new DirectoryInfo(dir);
                foreach (var subdir in dirInfo.EnumerateDirectories().ToArray())
                {
                    CleanUpAndDeleteDirectory(subdir.FullName);
                }
                foreach (var file in dirInfo.EnumerateFiles().ToArray())
                {
                    File.Delete(Path.Combine(dir, file.Name));
                }
                Directory.Delete(dir);
            }
            catch
            {
            }
        }

        public void DeleteFile(string file)
        {
            lock (lockObject)
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A null or empty path returns before the lock is taken; a file that doesn't exist is not
        /// an error.
        /// </summary>
        public void DeleteFileIfExists(string file)
        {
            if (string.IsNullOrEmpty(file))
                return;

            lock (lockObject)
            {
                try
                {
                    if (File.Exists(file))
                        File.Delete(file);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// False also stands for any caught exception, so it does not prove the directory is
        /// absent.
        /// </summary>
        public bool DirectoryExists(string path)
        {
            lock (lockObject)
            {
                try
                {
                    return Directory.Exists(path);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool FileExists(string path)
        {
            lock (lockObject)
            {
                try
                {
                    return File.Exists(path);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty sequence, for a missing directory, so callers must check. The
        /// sequence is lazy and nothing here is guarded, so errors raised while iterating reach the
        /// caller.
        /// </summary>
        public IEnumerable<string> GetDirectoryNames(string directoryName)
        {
            if (!Directory.Exists(directoryName))
                return null;
            return Directory.EnumerateDirectories(directoryName);
        }

        /// <summary>
        /// Null means the call itself threw; the try covers only creating the lazy sequence, not
        /// iterating it.
        /// </summary>
        public IEnumerable<string> GetFileNames(string directoryName)
        {
            try
            {
                return Directory.EnumerateFiles(directoryName);
            }
            catch
            {
                return null;
            }
        }

        public void MoveDirectory(string sourceDirectoryName, string destinationDirectoryName)
        {
            lock (lockObject)
            {
                try
                {
                    Directory.Move(sourceDirectoryName, destinationDirectoryName);
                }
                catch
                {
                }
            }
        }

        public void MoveFile(string sourceFileName, string destinationFileName)
        {
            lock (lockObject)
            {
                try
                {
                    File.Move(sourceFileName, destinationFileName);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A null callback returns before anything is opened. Exceptions from work are swallowed
        /// like open failures, and the stream is disposed either way, so work must not keep it. The
        /// lock is held while work runs; being reentrant, it lets work call this instance again on
        /// the same thread, while other threads using this instance wait.
        /// </summary>
        public void OpenFileAndDo(string path, FileMode mode, Action<FileStream> work)
        {
            if (work == null)
                return;

            lock (lockObject)
            {
                try
                {
                    using (var stream = File.Open(path, mode))
                    {
                        work.Invoke(stream);
                    }
                }
                catch
                {
                }
            }
        }

        public void OpenFileAndDo(string path, FileMode mode, FileAccess access, Action<FileStream> work)
        {
            if (work == null)
                return;

            lock (lockObject)
            {
                try
                {
                    using (var stream = File.Open(path, mode, access))
                    {
                        work.Invoke(stream);
                    }
                }
                catch
                {
                }
            }
        }

        public void OpenFileAndDo(string path, FileMode mode, FileAccess access, FileShare share, Action<FileStream> work)
        {
            if (work == null)
                return;

            lock (lockObject)
            {
                try
                {
                    using (var stream = File.Open(path, mode, access, share))
                    {
                        work.Invoke(stream);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// default(TRes) is returned for a null callback, a failed open or an exception in work, so
        /// a real result such as 0 or null cannot be told apart from failure. The stream is
        /// disposed once work returns, so work must not return it or anything still reading from
        /// it.
        /// </summary>
        public TRes OpenFileAndGet<TRes>(string path, FileMode mode, Func<FileStream, TRes> work)
        {
            if (work == null)
                return default(TRes);

            lock (lockObject)
            {
                try
                {
                    using (var stream = File.Open(path, mode))
                    {
                        return work.Invoke(stream);
                    }
                }
                catch
                {
                    return default(TRes);
                }
            }
        }

        public TRes OpenFileAndGet<TRes>(string path, FileMode mode, FileAccess access, Func<FileStream, TRes> work)
        {
            if (work == null)
                return default(TRes);

            lock (lockObject)
            {
                try
                {
                    using (var stream = File.Open(path, mode, access))
                    {
                        return work.Invoke(stream);
                    }
                }
                catch
                {
                    return default(TRes);
                }
            }
        }

        public TRes OpenFileAndGet<TRes>(string path, FileMode mode, FileAccess access, FileShare share, Func<FileStream, TRes> work)
        {
            if (work == null)
                return default(TRes);

            lock (lockObject)
            {
                try
                {
                    using (var stream = File.Open(path, mode, access, share))
                    {
                        return work.Invoke(stream);
                    }
                }
                catch
                {
                    return default(TRes);
                }
            }
        }

        /// <summary>
        /// Created per instance, so it serializes calls only among methods of the same
        /// StorageManager object.
        /// </summary>
        private object lockObject = new object();
    }
}
