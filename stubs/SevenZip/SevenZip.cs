// Stand-in for SevenZipSharp (namespace SevenZip), with only the members ZippingHelper calls. The
// native 7z library is not used: the library path is ignored, and the archive is written by
// SharpZipLib, with ZipCrypto when a password is given (SevenZipSharp's default for Zip too).
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace SevenZip
{
    /// <summary>The archive formats the compressor can write; Zip is the only one used.</summary>
    public enum OutArchiveFormat
    {
        Zip
    }

    public abstract class SevenZipBase
    {
        /// <summary>Nothing loads the native library, so the path is not kept.</summary>
        public static void SetLibraryPath(string libraryPath)
        {
        }
    }

    public class SevenZipCompressor : SevenZipBase
    {
        /// <summary>Applies to directory scans only, so named files are always compressed.</summary>
        public bool ScanOnlyWritable { get; set; }

        public OutArchiveFormat ArchiveFormat { get; set; }

        /// <summary>
        /// Writes the files into a new archive (an existing one is replaced), each under its file
        /// name; a null or empty password gives an unencrypted archive.
        /// </summary>
        public void CompressFilesEncrypted(string archiveName, string password, params string[] fileFullNames)
        {
            using (var zip = new ZipOutputStream(File.Create(archiveName)))
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zip.Password = password;
                }

                foreach (var file in fileFullNames)
                {
                    zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(Path.GetFileName(file))) { DateTime = File.GetLastWriteTime(file) });
                    using (var input = File.OpenRead(file))
                    {
                        input.CopyTo(zip);
                    }
                    zip.CloseEntry();
                }
            }
        }
    }
}
