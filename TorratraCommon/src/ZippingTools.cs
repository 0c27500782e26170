/*
 * Creates and reads zip archives with SharpZipLib. Whole directories go through FastZip, chosen
 * files through ZipFile updates, and archive contents can be read back into memory. The overloads
 * that take an encrypt flag map it to SecurityStrings.FirmwarePackage as the password, the shorter
 * ones pass false, and ZipFiles also accepts a password directly. The directory methods let
 * exceptions through, while ZipFiles and both extract methods catch them, log them through
 * SystemLogger and return a fallback.
 */
namespace Torratra.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using ICSharpCode.SharpZipLib.Core;
    using ICSharpCode.SharpZipLib.Zip;

    public static class ZippingTools
    {
        private const string Logger = "Torratra.Common.ZippingTools";

        /// <summary>
        /// The shorter overload, with no encryption.
        /// </summary>
        public static void FastZipDirectory(string sourceDirectory, string outPathName, bool openDirectory = false)
        {
            FastZipDirectory(sourceDirectory, outPathName, false, openDirectory);
        }

        /// <summary>
        /// With encrypt set, the archive is protected with the firmware package key
        /// (SecurityStrings.FirmwarePackage).
        /// </summary>
        public static void FastZipDirectory(string sourceDirectory, string outPathName, bool encrypt, bool openDirectory)
        {
            FastZip fastZip = new FastZip();
            if (encrypt)
            {
                fastZip.Password = SecurityStrings.FirmwarePackage;
            }
            // With recurse true and a null filter, every file in sourceDirectory and its
            // subfolders is added, stored with paths relative to sourceDirectory.
            fastZip.CreateZip(outPathName, sourceDirectory, true, null);

            // Opening the folder is attempted only when the archive exists and openDirectory is
            // set.
            if (!File.Exists(outPathName)) return;

            if (!openDirectory) return;

            string directory = Path.GetDirectoryName(outPathName);

            // GetDirectoryName returns null for a root path, so that case opens nothing.
            if (directory != null)
            {
                // Process.Start with a folder path opens it with the shell's default handler.
                Process.Start(directory);
            }
        }

        public static void FastUnZipToDirectory(string zipFilePath, string targetDirectory, bool openDirectory = false)
        {
            FastUnZipToDirectory(zipFilePath, targetDirectory, false, openDirectory);
        }

        /// <summary>
        /// With encrypted set, the archive is opened with the firmware package key
        /// (SecurityStrings.FirmwarePackage).
        /// </summary>
        public static void FastUnZipToDirectory(string zipFilePath, string targetDirectory, bool encrypted, bool openDirectory)
        {
            FastZip fastZip = new FastZip();
            if (encrypted)
            {
                fastZip.Password = SecurityStrings.FirmwarePackage;
            }
            // A null filter extracts every entry into targetDirectory and keeps the folder
            // structure stored in the archive.
            fastZip.ExtractZip(zipFilePath, targetDirectory, null);

            if (openDirectory && Directory.Exists(targetDirectory))
            {
                Process.Start(targetDirectory);
            }
        }

        /// <summary>
        /// With encrypt set, the archive is protected with the firmware package key
        /// (SecurityStrings.FirmwarePackage).
        /// </summary>
        public static void ZipFiles(IEnumerable<string> files, string outPathName, bool encrypt, string comment, bool openDirectory = false)
        {
            // Maps encrypt to the fixed password or to null; the overload below treats null or
            // empty as no password.
            ZipFiles(files, outPathName, encrypt ? SecurityStrings.FirmwarePackage : null, comment, openDirectory);
        }

        public static void ZipFiles(IEnumerable<string> files, string outPathName, string password, string comment, bool openDirectory = false)
        {
            try
            {
                using (ZipFile zipFile = ZipFile.Create(outPathName))
                {
                    // Nothing added between BeginUpdate and CommitUpdate is written to the archive
                    // until CommitUpdate.
                    zipFile.BeginUpdate();
                    if (!string.IsNullOrEmpty(password))
                    {
                        // The password is set before the entries are added, so they are added
                        // under it.
                        zipFile.Password = password;
                    }
                    zipFile.SetComment(comment);
                    foreach (string file in files)
                    {
                        // Each entry is stored under its bare file name, so files from different
                        // folders all end up at the archive root.
                        zipFile.Add(file, Path.GetFileName(file));
                    }
                    zipFile.CommitUpdate();
                }

                if (!(openDirectory && File.Exists(outPathName))) return;
                string directory = Path.GetDirectoryName(outPathName);

                if (directory != null)
                {
                    Process.Start(directory);
                }
            }
            catch (Exception ex)
            {
                // On any failure the file at outPathName is deleted, so no half-written archive is
                // left behind.
                SystemLogger.Exception(Logger, "ZipFiles", ex);
                if (File.Exists(outPathName))
                {
                    File.Delete(outPathName);
                }
            }
        }

        public static Tuple<string, List<byte[]>> ExtractZipFileToListOfByteArrays(string zipFilePath, string zipPassword)
        {
            // This empty comment and empty list are replaced only after every entry has been read,
            // so a failure part way through returns them rather than a partial list.
            Tuple<string, List<byte[]>> data =
                new Tuple<string, List<byte[]>>(string.Empty, new List<byte[]>());
            try
            {
                using (FileStream fs = File.OpenRead(zipFilePath))
                {
                    using (ZipFile zipFile = new ZipFile(fs))
                    {
                        List<byte[]> list = new List<byte[]>();
                        if (!string.IsNullOrEmpty(zipPassword))
                        {
                            zipFile.Password = zipPassword;
                        }
                        foreach (ZipEntry zipEntry in zipFile)
                        {
                            // Directory entries are skipped here, and so are zero-size files
                            // below, so list positions need not match entry positions in the
                            // archive.
                            if (zipEntry.IsFile)
                            {
                                using (Stream zipStream = zipFile.GetInputStream(zipEntry))
                                {
                                    if (zipEntry.Size > 0)
                                    {
                                        byte[] tmpBuffer = new byte[4096];
                                        // The copy buffer is 4096 bytes, or the entry's size when
                                        // that is smaller. A 100-byte entry uses a 100-byte
                                        // buffer, and a 10000-byte entry is copied 4096 bytes at a
                                        // time.
                                        if (zipEntry.Size < 4096)
                                        {
                                            tmpBuffer = new byte[zipEntry.Size];
                                        }
                                        using (MemoryStream outMemory = new MemoryStream())
                                        {
                                            StreamUtils.Copy(zipStream, outMemory, tmpBuffer);
                                            list.Add(outMemory.ToArray());
                                        }
                                    }
                                }
                            }
                        }
                        data = new Tuple<string, List<byte[]>>(zipFile.ZipFileComment, list);
                    }
                }

            }
            catch (Exception ex)
            {
                SystemLogger.Exception(Logger, "ExtractZipFileToListOfByteArrays", ex);
            }
            return data;
        }

        /// <summary>
        /// Returns each file entry of the archive as its name with its contents, in archive order;
        /// an archive that cannot be opened or read yields an empty list.
        /// </summary>
        public static List<Tuple<string, byte[]>> ExtractZipFileToListOfTuples(string zipFilePath, string zipPassword)
        {
            List<Tuple<string, byte[]>> list = new List<Tuple<string, byte[]>>();
            try
            {
                using (FileStream fs = File.OpenRead(zipFilePath))
                {
                    using (ZipFile zipFile = new ZipFile(fs))
                    {
                        if (!string.IsNullOrEmpty(zipPassword))
                        {
                            zipFile.Password = zipPassword;
                        }
                        foreach (ZipEntry zipEntry in zipFile)
                        {
                            // Unlike the method above, this keeps zero-size files as empty arrays,
                            // and each name keeps its folder path inside the archive.
                            if (!zipEntry.IsFile)
                            {
                                continue;
                            }
                            using (Stream zipStream = zipFile.GetInputStream(zipEntry))
                            {
                                using (MemoryStream outMemory = new MemoryStream())
                                {
                                    StreamUtils.Copy(zipStream, outMemory, new byte[4096]);
                                    list.Add(new Tuple<string, byte[]>(zipEntry.Name, outMemory.ToArray()));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(Logger, "ExtractZipFileToListOfTuples", ex);
                // Entries read before the failure are dropped as well.
                list.Clear();
            }
            return list;
        }
    }
}
