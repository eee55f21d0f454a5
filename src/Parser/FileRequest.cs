/*
 * Builds a file transfer request body: five single bytes, then chunk length, file length and error
 * code written by SetBytes, then the file name as ASCII. Building an Open request also calls
 * FileResponse.Reset, closing any unfinished download and recording the name.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using System;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class FileRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.File;

        public FileRequestType requestType { get; set; } = FileRequestType.Open;

        public byte SequenceNumber { get; set; }

        public FileType FileType { get; set; }

        public byte FileHandle { get; set; }

        public byte Segment { get; set; }

        public ushort chunkLength { get; set; }

        public uint fileLength { get; set; }

        public string FileName { get; set; } = "";

        public uint ErrorCode { get; set; }

        protected override byte[] GetMessageBody()
        {
           
            // Fifteen fixed bytes cover the single-byte fields and the three numbers; the name
            // adds one byte per character.
            var messageBody = new byte[15+FileName.Length];
            var offset = 0;
            messageBody[offset++] = SequenceNumber;
            messageBody[offset++] = (byte)this.requestType;
            messageBody[offset++] = (byte)FileType;
            messageBody[offset++] = FileHandle;
            messageBody[offset++] = Segment;
            offset += ScatsUtils.SetBytes(messageBody, offset, this.chunkLength);
            offset += ScatsUtils.SetBytes(messageBody, offset, this.fileLength);
            offset += ScatsUtils.SetBytes(messageBody, offset, this.ErrorCode);
            Array.Copy(Encoding.ASCII.GetBytes(this.FileName), 0, messageBody, offset, this.FileName.Length);
           
            // Must run before the Open reply is parsed, since FileResponse names the output file
            // from the static FileName.
            if (requestType == FileRequestType.Open)
                FileResponse.Reset(this.FileName);
            
            return messageBody;
        }

        protected override string ValidationError()
        {
            return null;
        }
    }
}
