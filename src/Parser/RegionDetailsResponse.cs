/*
 * Parses one region details reply. The first field is a region number byte, where 255 means no
 * more regions exist. It is followed by the version, region name, a licence option bitmask, an IP
 * address and a GUI port. Site entries then repeat until the read position reaches the message
 * data length from the header.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class RegionDetailsResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.RegionDetails;
        public ushort? RegionNumber { get; set; }
        public bool NoMoreRegions { get; set; }
        public string ScatsVersion { get; set; }
        public string RegionName { get; set; }
        public IDictionary<LicenceOption, bool> LicenceOptions { get; set; }
        public string IpAddress { get; set; }
        public ushort GuiPortNumber { get; set; }
        public List<RegionSiteInfos> Sites { get; set; }

        protected override void Parse(byte[] response)
        {
            var currPosition = 3; //Extended Data starts at byte 3

            //valid values: [1 ... 64 / 255]
            if (response[currPosition] < 1 || (response[currPosition] > 64 && response[currPosition] != 255))
            {
                // Values 0 and 65 to 254 throw, so a malformed reply is rejected before any
                // property is set.
                throw new ArgumentException($"Region number \"{response[currPosition]}\" not valid");
            }
            // For 255, only NoMoreRegions is set. RegionNumber stays null and all other properties
            // keep their defaults, including the null Sites list.
            if (response[currPosition] == 255) //No More Regions present
            {
                NoMoreRegions = true;
                return; //done with message
            }
            // The post-increment moves past the region number byte, to where the version starts.
            RegionNumber = response[currPosition++];

            //Scats version
            ScatsVersion = ScatsUtils.WordBytesToVersionString(response, currPosition, out currPosition);

            RegionName = ScatsUtils.BytesToStringWithTrailingZero(response, currPosition, ScatsConstants.MaxRegionNameLength, out currPosition);

            // Each LicenceOption value is passed to BitmaskToBool as the selector into this word.
            // As a result, every enum member gets an entry, true or false.
            var regionFunctionsAndServices = ScatsUtils.WordBytesToUshort(response, currPosition, out currPosition);
            LicenceOptions = new Dictionary<LicenceOption, bool>();
            foreach (LicenceOption licenceOption in Enum.GetValues(typeof(LicenceOption)))
            {
                var choice = ScatsUtils.BitmaskToBool(regionFunctionsAndServices, (uint)licenceOption);
                LicenceOptions.Add(licenceOption, choice);
            }

            IpAddress = ScatsUtils.DoubleWordBytesToIpAddress(response, currPosition, out currPosition);
            GuiPortNumber = ScatsUtils.WordBytesToUshort(response, currPosition, out currPosition);

            // The length comes from the message header at offset 0 and bounds the loop that reads
            // sites.
            var messageDataLength = ScatsUtils.GetMessageDataLength(response, 0);

            Sites = new List<RegionSiteInfos>();
            while (currPosition < messageDataLength)
            {
                // Each site entry is read as site id, subsystem number and area number, in that
                // order.
                var site = new RegionSiteInfos()
                {
                    SiteId = ScatsUtils.WordBytesToUshort(response, currPosition, out currPosition),
                    SubsystemNumber = ScatsUtils.ByteToUshort(response, currPosition, out currPosition),
                    AreaNumber = ScatsUtils.ByteToUshort(response, currPosition, out currPosition)
                };
                // An area number of 0 is stored as null.
                if (site.AreaNumber == 0)
                {
                    site.AreaNumber = null;
                }
                Sites.Add(site);
            }
        }
    }
}
