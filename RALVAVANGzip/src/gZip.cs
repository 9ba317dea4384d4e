/*
 * Bundles a list of files into one archive file and unpacks such an archive into a folder. Callers
 * queue paths with addFile, then zip writes each existing rooted file as a record: a 32-byte
 * zero-padded decimal text giving the name's UTF-8 byte count, the name, a 32-byte text giving the
 * content length, then the content bytes as they are. unzip walks those records in a temporary
 * copy of the archive, writes each entry under a free name in the destination and reports
 * executable-looking extensions in a message box. Both methods share the instance's buffer and
 * stream fields, so calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;

namespace RALVAVAN.Gzip
{
    public class gZip
    {
        #region Declaration
        /// <summary>
        /// Chunk buffer reused by the copy loop in zip and the extraction loop in unzip.
        /// </summary>
        byte[] buffer = new byte[8192];
        /// <summary>
        /// Paths queued by addFile; the list is never cleared, so a later zip call includes every
        /// path added so far.
        /// </summary>
        List<string> files = new List<string>();
        /// <summary>
        /// The stream fields are opened and closed within each call and reset to null in finally
        /// blocks, so the next call does not see a stale stream.
        /// </summary>
        FileStream fsOut = null;
        FileStream fsIn = null;
        GZipStream gzip = null;
        UTF8Encoding enc = new UTF8Encoding();
        #endregion

        #region Methods
        public gZip()
        {
        }

        public void addFile(string path)
        {
            // No check here: duplicates are kept, and relative or missing paths are only skipped
            // later, when zip tests each one.
            files.Add(path);
        }

        /// <summary>
        /// Returns the archive's byte count on success, and 0 when nothing is queued, when any file
        /// fails to open or copy, or when the written total differs from the first pass's estimate.
        /// </summary>
        public int zip(string gZipFilePath)
        {
            if (files.Count < 1)
            {
                return 0;
            }

            int expectedSize = 0;

            // The first pass sizes the archive without writing: per file 32 + 32 header bytes plus
            // name bytes plus content length, e.g. a.txt of 100 bytes adds 32 + 32 + 5 + 100 =
            // 169.
            foreach (string file in files)
            {
                try
                {
                    // Relative and missing paths are skipped silently in both passes, so they
                    // affect neither total.
                    if (Path.IsPathRooted(file) && File.Exists(file))
                    {
                        fsIn = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                        String FileName = Path.GetFileName(file).Trim();
                        Header hdr = new Header();
                        hdr.namesize = enc.GetByteCount(FileName);
                        hdr.filesize = (int)fsIn.Length;
                        expectedSize = expectedSize + hdr.NameSize.Length + hdr.FileSize.Length + hdr.namesize + hdr.filesize;
                    }
                }
                catch
                {
                    return 0;
                }
                finally
                {
                    if (fsIn != null)
                    {
                        fsIn.Close();
                        fsIn = null;
                    }
                }
            }

            int writtenSize = 0;


            // FileMode.Create truncates any existing archive at this path.
            fsOut = new FileStream(gZipFilePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            try
            {
                foreach (string file in files)
                {
                    try
                    {
                        if (Path.IsPathRooted(file) && File.Exists(file))
                        {
                            fsIn = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                            string FileName = Path.GetFileName(file).Trim();

                            byte[] namedata = enc.GetBytes(FileName);

                            Header hdr = new Header();
                            hdr.namesize = namedata.Length;
                            // The count is written as decimal digits into a zero-filled 32-byte
                            // field, e.g. 5 becomes the byte '5' followed by 31 zero bytes; unzip
                            // trims the zeros before parsing.
                            enc.GetBytes(hdr.namesize.ToString()).CopyTo(hdr.NameSize, 0);
                            fsOut.Write(hdr.NameSize, 0, hdr.NameSize.Length);
                            fsOut.Write(namedata, 0, namedata.Length);

                            hdr.filesize = (int)fsIn.Length;
                            enc.GetBytes(hdr.filesize.ToString()).CopyTo(hdr.FileSize, 0);
                            fsOut.Write(hdr.FileSize, 0, hdr.FileSize.Length);
                            writtenSize = writtenSize + hdr.NameSize.Length + namedata.Length + hdr.FileSize.Length;
                            int len = 0;
                            // Copies in buffer-sized chunks and stops after the first read shorter
                            // than the buffer, which is taken as end of file; a file whose length
                            // is a multiple of 8192 ends with one extra read that returns 0 and
                            // writes nothing.
                            do
                            {
                                len = fsIn.Read(buffer, 0, buffer.Length);
                                fsOut.Write(buffer, 0, len);
                                writtenSize += len;
                            }
                            while (buffer.Length == len);
                        }
                    }
                    catch
                    {
                        return 0;
                    }
                    finally
                    {
                        if (fsIn != null)
                        {
                            fsIn.Close();
                        }
                        fsIn = null;

                    }

                }
            }
            catch
            {
                return 0;
            }
            finally
            {
                fsOut.Close();
                fsOut = null;
            }

            try
            {

            }
            finally
            {
                if (gzip != null)
                {
                    gzip.Close();
                }
                gzip = null;

                if (fsIn != null)
                {
                    fsIn.Close();
                }
                fsIn = null;

                if (fsOut != null)
                {
                    fsOut.Close();
                }
                fsOut = null;
            }

            // A mismatch, such as a file changing size between the two passes, yields 0 even
            // though the archive file has been written.
            if (writtenSize == expectedSize)
            {
                return writtenSize;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns null on success, otherwise a message string: a fixed text for a relative
        /// destination, or the message of any exception raised while creating the folder or reading
        /// records.
        /// </summary>
        public string unzip(string gZipFilePath, string destinationFolderPath)
        {

            // Create a temp file to work on
            string tempFile = destinationFolderPath + @"\" + "temp.dat";
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }


            if (!Path.IsPathRooted(destinationFolderPath))
            {
                return "File Name is not Valid";
            }

            if (!Directory.Exists(destinationFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(destinationFolderPath);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }

            // Extraction reads from a copy named temp.dat in the destination, not from the archive
            // itself; the finally block below deletes this copy, and the check above removed any
            // earlier leftover.
            File.Copy(gZipFilePath, tempFile);

            try
            {
                fsIn = new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                int IndexInStream = 0;
                int ExecutableTotalNumber = 0;
                string ExecutableExtensionList = "";

                // Records are read back to back until the tracked offset reaches the copy's
                // length; the offset adds each header field, the name and the declared content
                // size.
                while (IndexInStream < fsIn.Length)
                {

                    Header hdr = new Header();
                    fsIn.Read(hdr.NameSize, 0, hdr.NameSize.Length);
                    IndexInStream += hdr.NameSize.Length;
                    // The zero padding written by zip is trimmed before parsing; a field that is
                    // not a decimal number makes Convert throw, which ends extraction with that
                    // message.
                    hdr.namesize = Convert.ToInt32(enc.GetString(hdr.NameSize).TrimEnd('\0'));
                    byte[] filenamedata = new byte[hdr.namesize];
                    fsIn.Read(filenamedata, 0, hdr.namesize);
                    IndexInStream += hdr.namesize;
                    String filename = enc.GetString(filenamedata);
                    if (checkExecutable(filename))
                    {
                        string ext = Path.GetExtension(filename);
                        // Counts every executable entry, so two .exe files give 2 while the
                        // extension appears once in the list.
                        ExecutableTotalNumber++;
                        // The comma list is searched for the whole extension, so one already listed
                        // is not added again.
                        if (("," + ExecutableExtensionList).IndexOf("," + ext + ",") < 0)
                        {
                            ExecutableExtensionList = ExecutableExtensionList + ext + ",";
                        }
                    }

                    fsIn.Read(hdr.FileSize, 0, hdr.FileSize.Length);
                    IndexInStream += hdr.FileSize.Length;
                    hdr.filesize = Convert.ToInt32(enc.GetString(hdr.FileSize).TrimEnd('\0'));
                    int remaining = hdr.filesize;

                    // Check if filename already exist ??
                    string fileNameToCreate = destinationFolderPath + @"\" + filename;
                    string destinationRoot = Path.GetFullPath(destinationFolderPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // A name with any directory part, or one resolving outside the destination
                    // root, aborts the whole extraction through the catch below; files already
                    // extracted stay in place.
                    if (filename != Path.GetFileName(filename) ||
                        !Path.GetFullPath(fileNameToCreate).StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Invalid file name in archive: " + filename);
                    }
                    int Iteration = 0;
                    string uniqueFileName = fileNameToCreate;
                    // A taken name gets a numbered suffix built from the original name each time,
                    // so report.txt becomes report(1).txt, then report(2).txt, never
                    // report(1)(2).txt.
                    while (File.Exists(uniqueFileName))
                    {
                        Iteration += 1;
                        uniqueFileName = Path.GetDirectoryName(uniqueFileName) + @"\" +
                        Path.GetFileNameWithoutExtension(fileNameToCreate) + "(" + Iteration.ToString() + ")" + Path.GetExtension(fileNameToCreate);
                    }

                    fsOut = new FileStream(uniqueFileName, FileMode.Create, FileAccess.Write);

                    int n = 0;

                    // Whole buffers are read while at least 8192 bytes remain; the tail is read
                    // with one exact-size read and the loop ends. A zero-byte read of a whole
                    // chunk means the archive is shorter than declared, and it throws.
                    while (remaining > 0)
                    {

                        if (remaining >= buffer.Length)
                        {
                            n = fsIn.Read(buffer, 0, buffer.Length);
                            if (n == 0)
                            {
                                throw new EndOfStreamException();
                            }

                            fsOut.Write(buffer, 0, n);
                            remaining -= n;
                        }
                        else
                        {
                            n = fsIn.Read(buffer, 0, remaining);
                            fsOut.Write(buffer, 0, n);
                            break;
                        }
                    }

                    // The offset advances by the declared size, not by the bytes actually read.
                    IndexInStream += hdr.filesize;

                    fsOut.Close();

                }

                // show warning message because it contains exe file type
                if (ExecutableTotalNumber > 0)
                {
                    ExecutableExtensionList = ExecutableExtensionList.TrimEnd(',');
                    ExecutableExtensionList = ExecutableExtensionList.Trim();
                    // The warning appears only after every entry has been extracted, and only when
                    // the loop finished without an exception.
                    MessageBox.Show("Be aware: There are at least " + ExecutableTotalNumber + " executables file types (" + ExecutableExtensionList + ") inside the imported reminders.");
                }

            }
            catch (Exception ex)
            {

                return ex.Message;
            }
            finally
            {
                fsIn.Close();
                fsIn = null;
                if (fsOut != null)
                {
                    fsOut.Close();
                }
                fsOut = null;

                // The temp copy is removed whether or not extraction succeeded.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
            return null;
        }

        private bool checkExecutable(string fileName)
        {
            // Comparison is on the lower-cased extension, so .EXE matches; a name without an
            // extension yields an empty string and false.
            string fileExtension = Path.GetExtension(fileName).ToLower();
            if (fileExtension.Equals(".exe") ||
                fileExtension.Equals(".bat") ||
                fileExtension.Equals(".dll") ||
                fileExtension.Equals(".com") ||
                fileExtension.Equals(".ocx") ||
                fileExtension.Equals(".vb") ||
                fileExtension.Equals(".vbe") ||
                fileExtension.Equals(".vbs") ||
                fileExtension.Equals(".wsc") ||
                fileExtension.Equals(".cmd") ||
                fileExtension.Equals(".js") ||
                fileExtension.Equals(".jse") ||
                fileExtension.Equals(".hta"))
            {
                return true;
            }
            return false;

        }
        #endregion

        #region Inner Class

        /// <summary>
        /// Per-record header: the byte arrays hold the fixed 32-byte text form of the two lengths,
        /// and the ints hold their parsed values.
        /// </summary>
        internal class Header
        {
            public byte[] NameSize = new byte[32];
            public byte[] FileSize = new byte[32];

            public int namesize;
            public int filesize;
        }

        #endregion
    }
}
