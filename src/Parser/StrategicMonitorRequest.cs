/*
 * Builds a strategic monitor request body. One byte combines the request type and the sending mode
 * by OR, followed by the region name in a field limited by MaxRegionNameLength, then the subsystem
 * numbers as encoded by ScatsUtils.ListUshortToBytes. Validation checks the region name first and
 * then requires a non-empty subsystem list, returning the first error found.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class StrategicMonitorRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.StrategicMonitor;

        public StrategicMonitorRequestType RequestType { get; set; }

        public SendingDataMode SendingDataMode { get; set; }
        
        public string RegionName { get; set; }
        public List<ushort> Subsystems { get; set; }

        protected override byte[] GetMessageBody()
        {
            var retList = new List<byte>();
            var beginning = (int)RequestType;
            // Both enums share this one byte, so their values must use different bits or they
            // blend together.
            beginning |= (int) SendingDataMode; 
            retList.Add((byte)beginning);

            retList.AddRange(ScatsUtils.StringToBytes(RegionName, ScatsConstants.MaxRegionNameLength));
            retList.AddRange(ScatsUtils.ListUshortToBytes(Subsystems));

            return retList.ToArray();
        }

        protected override string ValidationError()
        {
            return ScatsValidation.RegionNameValidation(RegionName, true) ??
                ScatsValidation.NotNullOrEmptyValidation(Subsystems, "subsystems");
        }
    }
}
