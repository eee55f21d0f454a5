/*
 * Base for the site graphics record parsers. MergeFrom checks the input, then calls the subclass
 * Parse, which reads one record body and returns the index just past it. Any failure, including
 * the checks here, is logged and rethrown as an ArgumentException naming the record type.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using System;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
	/// <summary>
	/// Class responsible for parsing site graphics within a Elvovia TC Omnia system
	/// </summary>
	public abstract class SiteGraphicsRecord
    {
        public abstract SiteGraphicsRecordType RecordType { get; }

        public abstract UInt16 MinRecordBodyLength { get; }

        /// <summary>
        /// Subclasses subtract this from the numbers they read.
        /// </summary>
        protected const int RecordNumberOffset = 63;

        protected const int StringDelimiterChar = 37;                   // '%'

        /// <summary>
        /// iResToIncrement is an absolute index into response, not a count of bytes consumed.
        /// </summary>
        protected abstract void Parse(byte[] response, int iRecordBody, out int iResToIncrement);

        public void MergeFrom(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            try
            {
                if (response == null)
                {
                    throw new ArgumentNullException(nameof(response));
                }

                // With a 10-byte response and a body starting at 7, only three bytes remain, which
                // is too few for a record needing 4.
                if (response.Length - iRecordBody < MinRecordBodyLength)
                {
                    throw new System.ComponentModel.DataAnnotations.ValidationException("response too small");
                }

                Parse(response, iRecordBody,out iResToIncrement);
            }
            catch ( Exception e)
            {
                Logger.Info(e.ToString(), "MergeFrom");
                // Only the inner exception's message is kept here; its full text goes to the log
                // line above.
                throw new ArgumentException("Site graphics record " + RecordType.ToString() + " (" + ((int)RecordType).ToString() + ") not valid: " + e.Message);
            }
        }
    }
}
