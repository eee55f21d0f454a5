/*
 * Builds a one-byte body, as Convert.ToByte turns SendUpdatesWhenInformationChanges into 1 or 0;
 * ValidationError returns null, so every value is accepted.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using System;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class ExtendedRegionDetailsRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.ExtendedRegionDetails;

        public bool SendUpdatesWhenInformationChanges { get; set; }

        protected override byte[] GetMessageBody()
        {
            return new[]
            {
                Convert.ToByte(SendUpdatesWhenInformationChanges)
            };
        }

        protected override string ValidationError()
        {
            return null;
        }
    }
}
