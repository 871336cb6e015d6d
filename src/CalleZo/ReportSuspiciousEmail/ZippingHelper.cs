using System;
using Microsoft.Office.Interop.Outlook;
using System.IO;
using System.Linq;
using System.Reflection;
using CalleZo.Common;
using CalleZo.ConfigurationManagement;
using CalleZo.Common.Logging;
using CalleZo.Redemption;

namespace CalleZo.ReportSuspiciousEmail
{
    /// <summary>
    /// Class to handle creating functionality related to zipping and password protecting file.
    /// </summary>
    public class ZippingHelper
    {
        /// <summary>
        /// Upper bound for the temp MSG path; longer paths have the subject part cut down to fit.
        /// </summary>
        internal const int SAFE_FULL_FILE_PATH_NAME_LENGTH = 128;

        private static string SevenZDllLocation
        {
            get
            {
                // The path is computed once and cached for the process; the empty string marks
                // "not yet computed".
                if (_7zDLLLocation == string.Empty)
                {
                    var location = new Uri(Assembly.GetExecutingAssembly().CodeBase);
                    var path = string.Empty;
                    // A 4-byte pointer means a 32-bit process, which needs the 32-bit library.
                    if (IntPtr.Size == 4)
                    {
                        path = @"\Zipping\7z.dll";
                    }
                    else
                    {
                        path = @"\Zipping\7z64.dll";
                    }

                    _7zDLLLocation = Path.GetDirectoryName(location.LocalPath) + path;
                }

                return _7zDLLLocation;
            }
        }

        // Data
        private static string _7zDLLLocation = string.Empty;

        // Properties

        private _MailItem OutlookMailItemForSOC { get; set; }

        private bool PasswordProtect
        {
            get
            {
                return ConfigurationManager.Instance.Settings.
                GetSettingAsBool("ZipPasswordProtect", false);
            }
        }

        public ZippingHelper(_MailItem outlookMailItemForSOC)
        {
            OutlookMailItemForSOC = outlookMailItemForSOC;
        }

        internal ZippingHelper()
        {
        }

        public void AddZippedSuspiciousOutlookEmailItemAsAttachment()
        {
            //
            // Get the original email's subject line or the meeting's subject line we're going to use
            //  to form the file name.
            //
            string subject = string.Empty;
            if (Globals.OutlookMailItem != null)
            {
                subject = Globals.OutlookMailItem.Subject;
            }
            else
            {
                subject = Globals.OutlookMeetingItem.Subject;
            }


            var fullFilePathNameToTempMSGFile = GetFullFilePathNameToTempMSGFile(subject);

            //
            //  Save the email as a MSG file in a temporary directory.
            //
            Utilities.SaveOutlookEmailItemAsMSGFile(fullFilePathNameToTempMSGFile);

            //
            // Set the name of the zipped file
            //
            var fullFilePathNameToTempZIPFile = fullFilePathNameToTempMSGFile.Replace(
                oldValue: ".msg",
                newValue: ".zip");

            //
            // Zip and password protect the attachment based on settings.
            //
            LoggingUtil.LogDebug($"Using seven zip DLL at {SevenZDllLocation}");
            SevenZip.SevenZipBase.SetLibraryPath(SevenZDllLocation);
            var seven = new SevenZip.SevenZipCompressor();
            // Library path is process-wide, so the retry below changes it for every later
            // compressor too.
            seven.ScanOnlyWritable = true;
            seven.ArchiveFormat = SevenZip.OutArchiveFormat.Zip;

            try
            {
                System.Exception firstException = null;

                //
                // Try to compress the file using the 7z.dll.
                //
                try
                {
                    CreateZippedOutlookEmail(seven, fullFilePathNameToTempZIPFile, fullFilePathNameToTempMSGFile);

                    // Log DEBUG message
                    LoggingUtil.LogDebug("Successfully created zipped email.");

                    //
                    // Attach the file to the email.
                    //
                    OutlookMailItemForSOC.Attachments.Add(fullFilePathNameToTempZIPFile,
                        OlAttachmentType.olByValue,
                        Type.Missing,
                        Type.Missing);

                    File.Delete(fullFilePathNameToTempZIPFile);
                    // Returning here still runs the finally block, which removes any leftover temp
                    // files.
                    return;
                }
                catch (System.Exception e)
                {
                    firstException = e;
                }

                //
                // If there was an exception, try the other dll.
                //
                try
                {
                    // The retry swaps to the other bitness of the library, in case the first
                    // choice failed to load.
                    if (SevenZDllLocation.Contains("7z64.dll"))
                    {
                        LoggingUtil.LogDebug($"An exception occurred trying to use seven zip DLL at {SevenZDllLocation}. Will try using the other seven zip DLL - 7z.dll");
                        SevenZip.SevenZipBase.SetLibraryPath(SevenZDllLocation.Replace("7z64.dll", "7z.dll"));
                    }
                    else
                    {
                        LoggingUtil.LogDebug($"An exception occurred trying to use seven zip DLL at {SevenZDllLocation}. Will try using the other seven zip DLL - 7z64.dll");
                        SevenZip.SevenZipBase.SetLibraryPath(SevenZDllLocation.Replace("7z.dll", "7z64.dll"));
                    }

                    //
                    // Attempt to create the zip file again.
                    //
                    CreateZippedOutlookEmail(seven, fullFilePathNameToTempZIPFile, fullFilePathNameToTempMSGFile);

                    // Log DEBUG message
                    LoggingUtil.LogDebug("Successfully created zip file(2nd try).");

                    //
                    // Attach the file to the email. 
                    //
                    OutlookMailItemForSOC.Attachments.Add(fullFilePathNameToTempZIPFile,
                        OlAttachmentType.olByValue,
                        Type.Missing,
                        Type.Missing);

                    File.Delete(fullFilePathNameToTempZIPFile);
                }
                catch (System.Exception e)
                {
                    //Log error that determines which exception occurred.
                    if (SevenZDllLocation.Contains("7z64.dll"))
                    {
                        LoggingUtil.LogError(
                            $"An exception occurred compressing file '{fullFilePathNameToTempMSGFile}'. " +
                            $"Tried using both the 7z64 DLL and the 7z DLL. " +
                            $"The 7z64 DLL exception message is '{firstException.Message}'. " +
                            $"The 7z DLL exception message is '{e.Message}'");
                    }
                    else
                    {
                        LoggingUtil.LogError(
                            $"An exception occurred compressing file '{fullFilePathNameToTempMSGFile}'. " +
                            $"Tried using both the 7z DLL and the 7z64 DLL. " +
                            $"The 7z DLL exception message is '{firstException.Message}'. " +
                            $"The 7z64 DLL exception message is '{e.Message}'");
                    }

                    // Rethrows after logging both messages; the finally block still cleans up the
                    // temp files.
                    throw;
                }
            }
            finally
            {
                EnsureTempFilesAreDeleted(
                fullFilePathNameToTempMSGFile,
                fullFilePathNameToTempZIPFile);
            }
        }

        private void CreateZippedOutlookEmail(
            SevenZip.SevenZipCompressor sevenZipCompressor,
            string fullFilePathNameToTempZIPFile,
            string fullFilePathNameToTempMSGFile)
        {
            LoggingUtil.LogDebug($"Compressing file '{fullFilePathNameToTempMSGFile}'. PasswordProtect = {PasswordProtect}");

            //
            // Create the zip with the encrypted option enabled as necessary.
            //
            if (PasswordProtect)
            {
                // The archive password is a fixed value, so recipients must know it out of band.
                sevenZipCompressor.CompressFilesEncrypted(
                fullFilePathNameToTempZIPFile,
                "<ZIP_PASSWORD_PLACEHOLDER>",
                new[] { fullFilePathNameToTempMSGFile });
            }
            else
            {
                // A null password produces an ordinary, unencrypted archive.
                sevenZipCompressor.CompressFilesEncrypted(
                fullFilePathNameToTempZIPFile,
                null,
                new[] { fullFilePathNameToTempMSGFile });
            }
        }

        internal string GetFullFilePathNameToTempMSGFile(string itemSubject)
        {
            //
            // Confirm we have an item subject.
            //
            if (string.IsNullOrWhiteSpace(itemSubject))
            {
                itemSubject = "unnamed_email";
            }

            //
            // Ensure we don't have invalid chars in the file name.
            //
            var firstProcessedSubject = RemoveInvalidCharactersFromFileName(itemSubject);

            // Set when every character of the subject was invalid.
            if (string.IsNullOrWhiteSpace(firstProcessedSubject))
            {
                firstProcessedSubject = "invalid_subject";
            }

            var fileNameWithoutPath = firstProcessedSubject + ".msg";

            //
            // Get the temp path and ensure no invalid path chars are in the path.
            //
            string tempDirectoryPath = RemoveInvalidCharactersFromFilePath(Path.GetTempPath());

            //
            // Get the full file path + the file name using the File name without the illegal chars.
            // 
            var fullFilePathNameToSavedMSGFile = Path.Combine(tempDirectoryPath, fileNameWithoutPath);

            //
            // If the full file path was too long then we need to truncate and remove the appropriate number of chars
            //  from the end of the file name until the full path is of a valid length.
            //
            if (fullFilePathNameToSavedMSGFile.Length > SAFE_FULL_FILE_PATH_NAME_LENGTH)
            {
                // Example: a 140-character path is 12 over the 128 limit, so a 30-character
                // subject is cut to 18 characters.
                var numberOfCharsByWhichInitialFullFilePathNameExceedsPathLimit =
                    fullFilePathNameToSavedMSGFile.Length - SAFE_FULL_FILE_PATH_NAME_LENGTH;

                var lengthToTruncatedFileName =
                    firstProcessedSubject.Length - numberOfCharsByWhichInitialFullFilePathNameExceedsPathLimit;

                //
                // The file name is not useful if there are no characters left in it.
                //
                if (lengthToTruncatedFileName <= 0)
                {
                    throw new System.Exception(
                        $"The full file path name to the temporary MSG file is too long, even when the " +
                        $"file name is truncated. The truncated file name length would be {lengthToTruncatedFileName}.");
                }

                LoggingUtil.LogDebug(
                    $"The initial full file path name to the temporary MSG file exceeds the max " +
                    $"file path limit ({SAFE_FULL_FILE_PATH_NAME_LENGTH}) by " +
                    $"{numberOfCharsByWhichInitialFullFilePathNameExceedsPathLimit} characters. " +
                    $"The file name will be truncated by {lengthToTruncatedFileName} characters accordingly.");

                var fileNameWithoutPathTruncated =
                    firstProcessedSubject.Substring(
                        0,
                        lengthToTruncatedFileName);

                fullFilePathNameToSavedMSGFile = Path.Combine(
                    tempDirectoryPath,
                    fileNameWithoutPathTruncated + ".msg");
            }

            return fullFilePathNameToSavedMSGFile;
        }

        /// <summary>
        /// This method's purpose is to ensure we clean up temp files.
        /// </summary>
        /// <param name="fullFilePathNameToTempMSGFile"></param>
        /// <param name="fullFilePathNameToTempZIPFile"></param>
        private void EnsureTempFilesAreDeleted(
            string fullFilePathNameToTempMSGFile,
            string fullFilePathNameToTempZIPFile)
        {
            //
            // Confirm we're cleaning up after ourselves with the MSG file that's been DevSkim excluded.
            //
            EnsureTempFileIsDeleted(fullFilePathNameToTempMSGFile); // DevSkim: ignore DS189424

            EnsureTempFileIsDeleted(fullFilePathNameToTempZIPFile);
        }

        /// <summary>
        /// Confirm the file is deleted and catch the exception (don't need to fail the method) if it
        ///  can't be deleted.
        /// </summary>
        /// <param name="fullFilePathNameToTempFile"></param>
        private void EnsureTempFileIsDeleted(string fullFilePathNameToTempFile)
        {
            try
            {
                // Deletion errors are swallowed so cleanup never masks the original outcome or
                // exception.
                if (!string.IsNullOrEmpty(fullFilePathNameToTempFile) && File.Exists(fullFilePathNameToTempFile))
                {
                    File.Delete(fullFilePathNameToTempFile);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets a string that has all invalid file path characters removed.
        /// </summary>        
        /// <param name="path">The string to process for invalid characters.</param>
        /// <returns>
        /// The processed string (where a file path may instead be returned with all invalid
        ///  characters removed).
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// Is thrown in the event the provided file path is empty.
        /// </exception>
        internal string RemoveInvalidCharactersFromFilePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("File path must have a value.", nameof(path));
            }

            // Get file path chars that are invalid according to core .net functionality.
            char[] invalidPathChars = Path.GetInvalidPathChars();

            // Using LINQ return the file path without the invalid chars.
            return new string(
                path.
                    ToCharArray().
                    Where(c => !invalidPathChars.Contains(c)).
                    ToArray());
        }

        /// <summary>
        /// Gets a string that has all invalid file name characters removed.
        /// </summary>
        /// <param name="fileName">The string to process for invalid characters.</param>
        /// <returns>
        /// The processed string (where a file path may instead be returned with all invalid
        ///  characters removed).
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// Is thrown in the event the provided file path is empty.
        /// </exception>
        private string RemoveInvalidCharactersFromFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("File name must have a value.", nameof(fileName));
            }

            // Get file path chars that are invalid according to core .net functionality.
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

            // Using LINQ return the file path without the invalid chars.
            return new string(
                fileName.
                    ToCharArray().
                    Where(c => !invalidFileNameChars.Contains(c)).
                    ToArray());
        }
    }
}
