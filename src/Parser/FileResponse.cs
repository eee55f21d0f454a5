/*
 * Decodes file transfer replies and drives one download at a time through static state shared by
 * all instances: file name, output stream, expected length and last handle, sequence and segment.
 * An Open reply creates the file and prepares a Read request; Read replies are checked, appended,
 * and on an end segment answered with the next Read or a Close.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using System;
using System.IO;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class FileResponse : ScatsResponse
    {
        public byte SequenceNumber;
        public FileRequest reply;
        public static string FileName;
        /// <summary>
        /// Length announced by the Open reply, compared with the size on disk once the download
        /// ends.
        /// </summary>
        static uint lastFileLength=0;
        private static FileStream ReceivedFile;
        private static byte lastSequenceNo;
        private static byte lastSegment;
        private static byte lastFileHandle;
        public static bool IsReading=false;

        public override MessageType MessageType => MessageType.File;

        public FileRequestType requestType { get; set; }

        public FileType FileType { get; set; }

        public byte FileHandle { get; set; }

        public byte Segment { get; set; }

        public ushort chunkLength { get; set; }

        public uint fileLength { get; set; }

        public uint ErrorCode { get; set; }

        /// <summary>
        /// Called when an Open request is built; an unfinished stream is closed and dropped with a
        /// warning first.
        /// </summary>
        public static void Reset(string filename)
        {
            if (ReceivedFile != null)
            {
                Logger.Warn("File " + FileName + " not completed, start to download new file " + filename);
                ReceivedFile.Close();
                ReceivedFile = null;
            }
            FileName = filename;
            IsReading = true; // reset flag
        }

        protected override void Parse(byte[] response)
        {
            var index = 3;
            SequenceNumber = response[index++];
            requestType = (FileRequestType)response[index++];
            FileType = (FileType)response[index++];
            FileHandle = response[index++];
            Segment = response[index++];
            chunkLength = ScatsUtils.WordBytesToUshort(response, index, out index);
            fileLength = ScatsUtils.DoubleWordBytesToUint(response, index, out index);
            ErrorCode = ScatsUtils.DoubleWordBytesToUint(response, index, out index);
            // A nonzero error code closes and drops the stream without building a reply, so reply
            // stays null.
            if (ErrorCode != 0)
            {
                IsReading = false;
                ReceivedFile?.Close();
                ReceivedFile = null;
                return;
            }
            if (requestType == FileRequestType.Open)
            {
                // The first Read asks for sequence 0 with chunk length 0xFFFF; the tracked
                // sequence and segment counter start from the same values.
                lastFileLength = fileLength;
                reply = new FileRequest();
                reply.SequenceNumber = 0;
                reply.requestType = FileRequestType.Read;
                reply.FileType = FileType;
                reply.FileHandle = FileHandle;
                reply.chunkLength = 0xFFFF;
                reply.fileLength = 0;
                lastFileHandle = FileHandle;
                lastSequenceNo = reply.SequenceNumber;
                lastSegment = 0;
                ReceivedFile = File.Create(GetDownloadPath());
                Logger.Info($"Start download {FileName}, {fileLength} bytes.");
            }
            else if (requestType == FileRequestType.Read)
            {
                // Segment number is the low seven bits, and the counter advances on each check, so
                // segments 0, 1, 2 must arrive in order.
                if (lastFileHandle != FileHandle)
                    throw new Exception("File handle changed while downloading");
                if (lastSequenceNo != SequenceNumber)
                    throw new Exception("Wrong sequence number while downloading file");
                if (lastSegment++ != (Segment & 0x7f))
                    throw new Exception("Wrong segment number while downloading file");
                if (ReceivedFile == null)
                    throw new Exception("Error saving downloaded file");
                // The chunk data starts right after the fixed fields.
                ReceivedFile.Write(response, index, this.chunkLength);

                Logger.Debug($"Download file sequence {SequenceNumber}, segment {Segment}, size {chunkLength}.");

                // The top bit marks a sequence's last segment, e.g. 0x82 is segment 2 and ends it;
                // other segments build no reply.
                if (1 == (Segment >> 7)) // end segment reached
                {
                    if (chunkLength != 0)
                    {
                        reply = new FileRequest();
                        // The next sequence number wraps from 255 to 0 as a byte.
                        reply.SequenceNumber = (byte)(SequenceNumber + 1);
                        reply.requestType = FileRequestType.Read;
                        reply.FileType = FileType;
                        reply.FileHandle = FileHandle;
                        reply.chunkLength = 0xFFFF;
                        reply.fileLength = 0xFFFFFFFF;
                        lastSequenceNo = reply.SequenceNumber;
                        lastSegment = 0;
                    }
                    else
                    {
                        // An empty end segment finishes the file: the stream is closed before its
                        // size is read, and a size that differs from the announced length throws
                        // after the file is saved.
                        if (ReceivedFile != null)
                        {
                            ReceivedFile.Flush();
                            ReceivedFile.Close();
                            ReceivedFile = null;
                            IsReading=false;
                            long filesize = (new FileInfo(GetDownloadPath()).Length);
                            Logger.Info($"Download completed file {FileName}, {filesize} bytes.");
                            if (filesize != lastFileLength)
                                throw new Exception($"{FileName} Download {filesize} bytes, expected {lastFileLength}");
                        }
                        if (requestType == FileRequestType.Read)
                        {
                            reply = new FileRequest();
                            reply.requestType = FileRequestType.Close;
                            reply.FileType = FileType;
                            reply.FileHandle = FileHandle;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Requires logPath plus FileName to resolve inside logPath's directory; a name climbing
        /// out with "..", or resolving to the directory itself, throws.
        /// </summary>
        private static string GetDownloadPath()
        {
            var baseDir = Path.GetDirectoryName(Path.GetFullPath(ScatsAdapter.logPath + "_")) ?? string.Empty;
            baseDir = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(ScatsAdapter.logPath + FileName);
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || fullPath.Length == baseDir.Length)
                throw new Exception($"Invalid file name {FileName}");
            return fullPath;
        }

        /// <summary>
        /// Any exception from the check is reported as an invalid message rather than propagated.
        /// </summary>
        protected override bool IsValidMessageResponse(byte[] response)
        {
            try
            {
                return ScatsUtils.IsValidMessage(response, MessageType.File);
            }
            catch { return false; }
        }
    }
}
