/*
 * Extracts every entry of a zip archive under a destination directory and reports progress after
 * each file is written. The method computes totals up front, then walks the entries in order.
 * Directory entries become folders, and file entries get their parent folders created before being
 * written out. After each file, the counters are advanced and reported. The three-argument
 * overload never overwrites, so an existing file makes the extraction throw.
 */
#pragma warning disable 1591
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace MidaVex.Setting
{
    /// <summary>
    /// Snapshot of extraction progress; counts cover file entries only, while sizes are
    /// uncompressed byte totals.
    /// </summary>
    internal class CompressionProgressInfo
    {
        public int TotalCount { get; set; }
        public double TotalSize { get; set; }
        public int ProcessedCount { get; set; }
        public double ProcessedSize { get; set; }
        public string CurrentEntry { get; set; }

        public CompressionProgressInfo(int totalCount, double totalSize, int processedCount, double processedSize,
            string currentEntry)
        {
            TotalCount = totalCount;
            TotalSize = totalSize;
            ProcessedCount = processedCount;
            ProcessedSize = processedSize;
            CurrentEntry = currentEntry;
        }
    }

    internal static class CustomZipExtensions
    {
        public static void ExtractToDirectory(this ZipArchive source, string destinationDirectoryName,
            IProgress<CompressionProgressInfo> progress)
        {
            ExtractToDirectory(source, destinationDirectoryName, progress, false);
        }

        public static void ExtractToDirectory(this ZipArchive source, string destinationDirectoryName,
            IProgress<CompressionProgressInfo> progress, bool overwrite)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (destinationDirectoryName == null) throw new ArgumentNullException(nameof(destinationDirectoryName));

            var di = Directory.CreateDirectory(destinationDirectoryName);
            var dirFullPath = di.FullName;
            // The trailing separator makes the prefix check below exact, so a destination "out"
            // cannot be matched by a sibling such as "outer".
            if (!dirFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                dirFullPath += Path.DirectorySeparatorChar;

            // Directory entries are excluded from the count. For example, entries "a/", "a/b.txt"
            // (10 bytes) and "c.txt" (5 bytes) give totalCount 2 and totalSize 15.
            var totalCount = source.Entries.Count(e => Path.GetFileName(e.FullName).Length != 0);
            double totalSize = source.Entries.Sum(e => e.Length);
            var processedCount = 0;
            double processedSize = 0;
            var progressInfo = new CompressionProgressInfo(totalCount, totalSize, processedCount, processedSize, string.Empty);

            foreach (var entry in source.Entries)
            {
                var destinationPath = Path.GetFullPath(Path.Combine(dirFullPath, entry.FullName));
                // Rejects any entry whose resolved full path, after ".." segments are applied,
                // lands outside the destination directory.
                if (!destinationPath.StartsWith(dirFullPath, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("File is extracting to outside of the folder specified.");

                // An empty file name means the entry path ends in a separator, which marks a
                // directory entry; such an entry must carry no data.
                if (Path.GetFileName(destinationPath).Length == 0)
                {
                    if (entry.Length != 0) throw new IOException("Directory entry with data.");
                    Directory.CreateDirectory(destinationPath);
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                    entry.ExtractToFile(destinationPath, overwrite);
                    
                    processedCount += 1;
                    processedSize += entry.Length;
                    progressInfo.CurrentEntry = entry.FullName;
                    progressInfo.ProcessedCount = processedCount;
                    progressInfo.ProcessedSize = processedSize;
                    // The same progressInfo instance is reported each time and then changed in
                    // place, so a receiver that reads it later sees the newest counts.
                    progress.Report(progressInfo);
                }
            }
        }
    }
}
