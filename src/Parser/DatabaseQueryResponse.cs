/*
 * Decodes one reply to an SQL query: sequence and session bytes, then a control byte holding the
 * response type and paging flags. Depending on the type, the rest is a list of column headings or
 * record fields, or an SQL error message. Any other response type leaves Result and
 * SqlErrorMessage unset.
 */
using System.Text;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class DatabaseQueryResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.DatabaseQuery;
        public override string MinScatsVersionSuppported => "6.8.1";

        public byte Sequence { get; set; }

        public byte Session { get; set; }

        public QueryResponseType ResponseType { get; set; }

        public bool IsNotFirtResponse { get; set; }

        public bool IsNotLastResponse { get; set; }

        public bool IsLastRecord { get; set; }

        public string[] Result { get; set; }

        public string SqlErrorMessage { get; set; }

        protected override void Parse(byte[] response)
        {
            var offset = 3;

            Sequence = (byte)ScatsUtils.ByteToUshort(response, offset, out offset);
            Session = (byte)ScatsUtils.ByteToUshort(response, offset, out offset);

            var controlFlag = ScatsUtils.ByteToUshort(response, offset, out offset);

            // The low three bits give the response type, and bits 4, 5 and 6 hold the not-first,
            // not-last and last-record flags.
            ResponseType = (QueryResponseType)ScatsUtils.BitsToUshort(controlFlag, 0, 3);
            IsNotFirtResponse = ScatsUtils.BitToBool(controlFlag, 4);
            IsNotLastResponse = ScatsUtils.BitToBool(controlFlag, 5);
            IsLastRecord = ScatsUtils.BitToBool(controlFlag, 6);

            //column names and data
            if (ResponseType == QueryResponseType.Record || ResponseType == QueryResponseType.ColumnHeadings)
            {
                var resultLength = ScatsUtils.GetMessageDataLength(response);
                // The text runs from the current offset up to index resultLength + 2. For example,
                // with offset 6 and a data length of 20 this reads 16 bytes, indexes 6 to 21.
                var responseData = Encoding.ASCII.GetString(response, offset, resultLength + 2 - offset);
                // Null characters are removed first, then the text is split on the vertical tab
                // character that separates the fields or headings.
                Result = responseData.Replace("\0", "").Split('\u000B');
            }  
            //error message
            else if (ResponseType == QueryResponseType.SqlErrorMessage)
            {
                var messageLength = ScatsUtils.GetMessageDataLength(response);

                // Reads the error text over messageLength - offset bytes from the current offset,
                // and the out value is not used.
                SqlErrorMessage = ScatsUtils.BytesToStringWithTrailingZero(response, offset, messageLength - offset, out _);
            }
        }
    }
}
