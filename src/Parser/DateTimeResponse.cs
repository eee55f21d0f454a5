/*
 * Decodes the server's date and time: a year word at index 3, then month, day, hour, minute and
 * second as single bytes at indexes 5 to 9.
 */
using System;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class DateTimeResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.DateTime;

        public DateTime DateTimeUtc { get; set; }

        /// <summary>
        /// The fields build a DateTime of Unspecified kind, which ToUniversalTime treats as this
        /// host's local time. Out-of-range fields, such as month 0, make the DateTime constructor
        /// throw.
        /// </summary>
        protected override void Parse(byte[] response)
        {
            int year = ScatsUtils.WordBytesToUshort(response, 3),
                month = response[5],
                day = response[6],
                hour = response[7],
                minute = response[8],
                second = response[9];

            //SCATS sends message in local time
            DateTimeUtc = new DateTime(year, month, day, hour, minute, second).ToUniversalTime();
        }
    }
}
