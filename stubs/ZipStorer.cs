// Replacement for the ZipStorer library, which no package registry here serves: only the members
// that Program calls, handing the work on to the framework's own ZipArchive.
using System.Collections.Generic;

namespace System.IO.Compression
{
    /// <summary>
    /// Reads a zip archive's entries, files and folders, and extracts them one by one.
    /// </summary>
    public class ZipStorer
    {
        private ZipArchive _archive;

        /// <summary>
        /// One entry of the archive; a folder's name ends with "/".
        /// </summary>
        public class ZipFileEntry
        {
            internal ZipArchiveEntry _entry;

            public string FilenameInZip
            {
                get { return _entry.FullName; }
            }
        }

        public static ZipStorer Open(string filename, FileAccess access)
        {
            var mode = access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update;
            return new ZipStorer { _archive = ZipFile.Open(filename, mode) };
        }

        /// <summary>
        /// Lists every entry, folders included, in the archive's order.
        /// </summary>
        public List<ZipFileEntry> ReadCentralDir()
        {
            var entries = new List<ZipFileEntry>();
            foreach (var entry in _archive.Entries)
            {
                entries.Add(new ZipFileEntry { _entry = entry });
            }
            return entries;
        }

        /// <summary>
        /// Makes a folder entry a folder; writes a file entry, creating its folders and
        /// overwriting a file already there.
        /// </summary>
        public void ExtractFile(ZipFileEntry zfe, string filename)
        {
            if (zfe.FilenameInZip.EndsWith("/"))
            {
                Directory.CreateDirectory(filename);
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                zfe._entry.ExtractToFile(filename, true);
            }
        }

        public void Close()
        {
            _archive.Dispose();
        }
    }
}
