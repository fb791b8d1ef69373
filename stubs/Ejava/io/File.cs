// Plain stand-in for the runtime's java.io.File: only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Saxon.Ejava.io
{
    /// <summary>
    /// A file-system path, with the file operations handed on to System.IO.
    /// </summary>
    public class File
    {
        /// <summary>The platform's directory separator, as a string.</summary>
        public static readonly string separator = Path.DirectorySeparatorChar.ToString();

        private static readonly List<string> deleteOnExitPaths = new List<string>();
        private static bool deleteOnExitHooked;

        private readonly string path;

        public File(string pathname)
        {
            if (pathname == null)
            {
                throw new Saxon.Ejava.lang.NullPointerException();
            }
            path = pathname;
        }

        public File(string parent, string child)
        {
            path = parent == null ? child : Path.Combine(parent, child);
        }

        public File(File parent, string child) : this(parent?.path, child)
        {
        }

        /// <summary>A file named by a "file:" URI.</summary>
        public File(Uri uri)
        {
            if (!uri.IsAbsoluteUri || !uri.IsFile)
            {
                throw new Saxon.Ejava.lang.IllegalArgumentException("URI is not a file URI: " + uri);
            }
            path = uri.LocalPath;
        }

        public string getPath()
        {
            return path;
        }

        /// <summary>The last name in the path (the part after the last separator).</summary>
        public string getName()
        {
            string trimmed = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return trimmed.Length == 0 ? "" : Path.GetFileName(trimmed);
        }

        /// <summary>The path of the parent, or null if this path names no parent.</summary>
        public string getParent()
        {
            string trimmed = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (trimmed.Length == 0)
            {
                return null;
            }
            string parent = Path.GetDirectoryName(trimmed);
            return string.IsNullOrEmpty(parent) ? null : parent;
        }

        public File getParentFile()
        {
            string parent = getParent();
            return parent == null ? null : new File(parent);
        }

        public bool isAbsolute()
        {
            return Path.IsPathFullyQualified(path);
        }

        public string getAbsolutePath()
        {
            return Path.GetFullPath(path);
        }

        /// <summary>The absolute path with "." and ".." segments resolved.</summary>
        public string getCanonicalPath()
        {
            return Path.GetFullPath(path);
        }

        public File getCanonicalFile()
        {
            return new File(getCanonicalPath());
        }

        public bool exists()
        {
            return global::System.IO.File.Exists(path) || Directory.Exists(path);
        }

        public bool isDirectory()
        {
            return Directory.Exists(path);
        }

        public bool isFile()
        {
            return global::System.IO.File.Exists(path);
        }

        /// <summary>The size in bytes; 0 for a directory or a missing file.</summary>
        public long length()
        {
            return isFile() ? new FileInfo(path).Length : 0L;
        }

        /// <summary>The time of last change in milliseconds since 1970; 0 for a missing file.</summary>
        public long lastModified()
        {
            if (!exists())
            {
                return 0L;
            }
            DateTime t = isDirectory() ? Directory.GetLastWriteTimeUtc(path) : global::System.IO.File.GetLastWriteTimeUtc(path);
            return new DateTimeOffset(t).ToUnixTimeMilliseconds();
        }

        /// <summary>Deletes the file, or the directory if it is empty; true on success.</summary>
        public bool delete()
        {
            try
            {
                if (isDirectory())
                {
                    Directory.Delete(path, false);
                    return true;
                }
                if (isFile())
                {
                    global::System.IO.File.Delete(path);
                    return true;
                }
                return false;
            }
            catch (Exception e) when (e is global::System.IO.IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Arranges for the file or directory to be deleted when the process ends.</summary>
        public void deleteOnExit()
        {
            lock (deleteOnExitPaths)
            {
                deleteOnExitPaths.Add(getAbsolutePath());
                if (!deleteOnExitHooked)
                {
                    deleteOnExitHooked = true;
                    AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
                    {
                        lock (deleteOnExitPaths)
                        {
                            // Deleted in reverse order of registration, as files registered
                            // after their directory are removed first.
                            for (int i = deleteOnExitPaths.Count - 1; i >= 0; i--)
                            {
                                new File(deleteOnExitPaths[i]).delete();
                            }
                        }
                    };
                }
            }
        }

        /// <summary>Creates the directory if its parent exists and it does not; true on success.</summary>
        public bool mkdir()
        {
            if (exists())
            {
                return false;
            }
            string parent = Path.GetDirectoryName(getAbsolutePath().TrimEnd(Path.DirectorySeparatorChar));
            if (parent != null && !Directory.Exists(parent))
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception e) when (e is global::System.IO.IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Creates the directory and any missing parents; true if anything was created.</summary>
        public bool mkdirs()
        {
            if (exists())
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception e) when (e is global::System.IO.IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Moves or renames the file or directory; true on success.</summary>
        public bool renameTo(File dest)
        {
            try
            {
                if (isDirectory())
                {
                    Directory.Move(path, dest.path);
                    return true;
                }
                if (isFile())
                {
                    global::System.IO.File.Move(path, dest.path);
                    return true;
                }
                return false;
            }
            catch (Exception e) when (e is global::System.IO.IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>The names of the entries of this directory, or null if it is not one.</summary>
        public string[] list()
        {
            if (!isDirectory())
            {
                return null;
            }
            List<string> names = new List<string>();
            foreach (string entry in Directory.EnumerateFileSystemEntries(path))
            {
                names.Add(Path.GetFileName(entry));
            }
            return names.ToArray();
        }

        /// <summary>The entries of this directory, or null if it is not one.</summary>
        public File[] listFiles()
        {
            return listFiles(null);
        }

        /// <summary>The entries of this directory accepted by the filter (all if it is null).</summary>
        public File[] listFiles(FilenameFilter filter)
        {
            string[] names = list();
            if (names == null)
            {
                return null;
            }
            List<File> files = new List<File>();
            foreach (string name in names)
            {
                if (filter == null || filter.accept(this, name))
                {
                    files.Add(new File(this, name));
                }
            }
            return files.ToArray();
        }

        /// <summary>
        /// The absolute "file:" URI of this path; a directory's URI ends with "/".
        /// </summary>
        public Uri toURI()
        {
            string abs = getAbsolutePath();
            if (isDirectory() && !abs.EndsWith(separator))
            {
                abs += separator;
            }
            return new Uri(abs);
        }

        public FilePath toPath()
        {
            return new FilePath(this);
        }

        /// <summary>
        /// A reader of the file's text in the named encoding. Throws UnsupportedEncodingException for
        /// an unknown encoding and FileNotFoundException when the file cannot be opened.
        /// </summary>
        public TextReader getInputStreamReader(string encoding)
        {
            Encoding enc;
            try
            {
                enc = Encoding.GetEncoding(encoding);
            }
            catch (ArgumentException)
            {
                throw new UnsupportedEncodingException(encoding);
            }
            try
            {
                return new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read), enc);
            }
            catch (Exception e) when (e is global::System.IO.FileNotFoundException || e is DirectoryNotFoundException || e is UnauthorizedAccessException)
            {
                throw new FileNotFoundException(path + " (" + e.Message + ")");
            }
        }

        /// <summary>
        /// A stream writing at the end of the file, which is created if missing. Throws
        /// FileNotFoundException when the file cannot be opened or created.
        /// </summary>
        public FileStream makeAppendOutputStream()
        {
            try
            {
                return new FileStream(path, FileMode.Append, FileAccess.Write);
            }
            catch (Exception e) when (e is DirectoryNotFoundException || e is UnauthorizedAccessException)
            {
                throw new FileNotFoundException(path + " (" + e.Message + ")");
            }
        }

        /// <summary>
        /// Creates a new empty file with a unique name made of prefix, a random part and suffix
        /// (".tmp" when suffix is null), in the directory given or else the temporary directory.
        /// </summary>
        public static File createTempFile(string prefix, string suffix, File directory = null)
        {
            if (prefix == null || prefix.Length < 3)
            {
                throw new Saxon.Ejava.lang.IllegalArgumentException("Prefix string too short");
            }
            string dir = directory == null ? Path.GetTempPath() : directory.getAbsolutePath();
            string ext = suffix ?? ".tmp";
            while (true)
            {
                string name = prefix + Guid.NewGuid().ToString("N").Substring(0, 16) + ext;
                string full = Path.Combine(dir, name);
                try
                {
                    using (new FileStream(full, FileMode.CreateNew, FileAccess.Write))
                    {
                    }
                    return new File(full);
                }
                catch (global::System.IO.IOException) when (global::System.IO.File.Exists(full))
                {
                    // The name was taken in the meantime: try another.
                }
            }
        }

        public override string ToString()
        {
            return path;
        }

        /// <summary>
        /// The path of a File seen as a path object, giving its URI.
        /// </summary>
        public class FilePath
        {
            private readonly File file;

            internal FilePath(File file)
            {
                this.file = file;
            }

            public Uri toUri()
            {
                return file.toURI();
            }
        }
    }
}
