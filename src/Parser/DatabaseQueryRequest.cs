/*
 * Builds an SQL query request for servers of version 6.8.1 or later. The body is a sequence byte,
 * a session byte and a zero byte, followed by the query text converted by
 * ScatsUtils.StringToBytes.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class DatabaseQueryRequest : ScatsRequest
    {
        public DatabaseQueryRequest(string sql)
        {
            // A new request starts with sequence and session set to 0, and both can be changed
            // through their setters before the body is built.
            Sequence = 0;
            Session = 0;
            Query = sql;
        }

        public override MessageType MessageType => MessageType.DatabaseQuery;
        public override string MinScatsVersionSuppported => "6.8.1";

        public byte Sequence { get; set; }

        public byte Session { get; set; }

        public string Query { get; set; }

        protected override byte[] GetMessageBody()
        {
            var result = new List<byte> { Sequence, Session, 0 };

            result.AddRange(ScatsUtils.StringToBytes(Query));

            return result.ToArray();
        }

        protected override string ValidationError()
        {            
            // A null or empty query is rejected.
            return ScatsValidation.NotNullOrEmptyValidation(Query, "Query");
        }
    }
}
