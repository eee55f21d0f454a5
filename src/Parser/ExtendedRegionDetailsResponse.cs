/*
 * Decodes one region record of an extended region details reply. A region number of 255 marks the
 * end of the list and leaves every other property unset, so Sites stays null. Otherwise the fixed
 * part is read field by field in wire order, two flag values are split into booleans and modes,
 * and the remaining bytes are read as site entries.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class ExtendedRegionDetailsResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.ExtendedRegionDetails;

        public ushort RegionNumber { get; set; }

        public bool NoMoreRegions { get; set; }

        public string ScatsVersion { get; set; }

        public string RegionName { get; set; }

        public ExtendedControllerDetailsControlMode ControlMode { get; set; }

        public bool VaxCmsLicensed { get; set; }

        public bool VaxCmsUsageEnabled { get; set; }

        public bool DidoLicensed { get; set; }

        public bool AnttsLicensed { get; set; }

        public bool SimulationEnabled { get; set; }

        public bool FixedTimePlansOnly { get; set; }

        public bool TestRegion { get; set; }

        public bool DongleEnabled { get; set; }

        public bool NetworkedSitesEnabled { get; set; }

        public bool DialUpSitesEnabled { get; set; }

        public string IpAddress { get; set; }

        public ushort GuiPortNumber { get; set; }

        public ushort ItsPortNumber { get; set; }

        public ushort BuildNumber { get; set; }

        public ExtendedRegionDetailsUpdateType UpdateType { get; set; }

        public object RegionConnected { get; set; }

        public bool RegionInService { get; set; }

        /// <summary>
        /// Read only to keep the offset in step; being private, callers cannot see it.
        /// </summary>
        private ushort NetworkedSitesPort { get; set; }

        public List<RegionSiteInfos> Sites { get; set; }

        protected override void Parse(byte[] response)
        {
            var startByte = 3;
            RegionNumber = ScatsUtils.ByteToUshort(response, startByte, out startByte);
            NoMoreRegions = RegionNumber == 255;
            if (!NoMoreRegions)
            {
                ScatsVersion = ScatsUtils.WordBytesToVersionString(response, startByte, out startByte);
                // The helper is passed 6 as the name width before the offset.
                RegionName = ScatsUtils.BytesToStringWithTrailingZero(response, 6, startByte, out startByte);
                var regionFlags = ScatsUtils.ByteToUshort(response, startByte, out startByte);
                // Bits 7 to 10 of this flag value are not read.
                ControlMode = (ExtendedControllerDetailsControlMode)ScatsUtils.BitsToUshort(regionFlags, 1, 1);
                VaxCmsLicensed = ScatsUtils.BitToBool(regionFlags, 2);
                DidoLicensed = ScatsUtils.BitToBool(regionFlags, 3);
                AnttsLicensed = ScatsUtils.BitToBool(regionFlags, 4);
                SimulationEnabled = ScatsUtils.BitToBool(regionFlags, 5);
                FixedTimePlansOnly = ScatsUtils.BitToBool(regionFlags, 6);
                TestRegion = ScatsUtils.BitToBool(regionFlags, 11);
                DongleEnabled = ScatsUtils.BitToBool(regionFlags, 12);
                NetworkedSitesEnabled = ScatsUtils.BitToBool(regionFlags, 13);
                DialUpSitesEnabled = ScatsUtils.BitToBool(regionFlags, 14);
                VaxCmsUsageEnabled = ScatsUtils.BitToBool(regionFlags, 15);
                IpAddress = ScatsUtils.DoubleWordBytesToIpAddress(response, startByte, out startByte);
                GuiPortNumber = ScatsUtils.WordBytesToUshort(response, startByte, out startByte);
                ScatsUtils.ByteToUshort(response, startByte, out startByte); // Skip 'reserved'
                BuildNumber = ScatsUtils.ByteToUshort(response, startByte, out startByte);
                ItsPortNumber = ScatsUtils.WordBytesToUshort(response, startByte, out startByte);
                // The variable is reused for the second flag value, which supplies the update
                // type, connection and in-service state.
                regionFlags = ScatsUtils.ByteToUshort(response, startByte, out startByte);
                UpdateType = (ExtendedRegionDetailsUpdateType)ScatsUtils.BitsToUshort(regionFlags, 0, 1);
                RegionConnected = ScatsUtils.BitToBool(regionFlags, 1);
                RegionInService = ScatsUtils.BitToBool(regionFlags, 2);
                NetworkedSitesPort = ScatsUtils.WordBytesToUshort(response, startByte, out startByte);
                // The loop bound is the length read from the start of the message, compared
                // against the running offset.
                var messageDataLength = ScatsUtils.GetMessageDataLength(response, 0);

                Sites = new List<RegionSiteInfos>();
                // Each pass consumes a site id word and two single-byte numbers; with no bytes
                // left the list stays empty.
                while (startByte < messageDataLength)
                {
                    var siteInfo = new RegionSiteInfos()
                    {
                        SiteId = ScatsUtils.WordBytesToUshort(response, startByte, out startByte),
                        SubsystemNumber = ScatsUtils.ByteToUshort(response, startByte, out startByte),
                        AreaNumber = ScatsUtils.ByteToUshort(response, startByte, out startByte)
                    };
                    Sites.Add(siteInfo);
                }
            }
        }
    }
}
