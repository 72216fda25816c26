// Stand-in for the SevenZipSharp library (not served by any package registry here): the members
// that VehiclesDbUpdateClient calls, reading 7z archives, AES-encrypted ones too, with SharpCompress.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace SevenZip
{
    public class SevenZipExtractor : IDisposable
    {
        private readonly SevenZipArchive archive;

        public SevenZipExtractor(string archiveFullName) : this(archiveFullName, null)
        {
        }

        public SevenZipExtractor(string archiveFullName, string password)
        {
            archive = SevenZipArchive.Open(archiveFullName, new ReaderOptions { Password = password });
        }

        /// <summary>The names of the archive's entries, folders too, in archive order.</summary>
        public ReadOnlyCollection<string> ArchiveFileNames
        {
            get { return archive.Entries.Select(entry => entry.Key).ToList().AsReadOnly(); }
        }

        public void ExtractFile(int index, Stream stream)
        {
            using (Stream entryStream = archive.Entries.ElementAt(index).OpenEntryStream())
            {
                entryStream.CopyTo(stream);
            }
        }

        /// <summary>Extracts every entry under directory, keeping the archive's folders.</summary>
        public void ExtractArchive(string directory)
        {
            foreach (SevenZipArchiveEntry entry in archive.Entries)
            {
                if (entry.IsDirectory)
                    Directory.CreateDirectory(Path.Combine(directory, entry.Key));
                else
                    entry.WriteToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
            }
        }

        /// <summary>Closes the archive file.</summary>
        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
