/*
 * Decodes the phase-change variant of the site status message. This variant is recognised by the
 * marker 0xFFFE in place of the timestamp at offset 3. Parse reads fixed four-byte records
 * starting at offset 5. ToMeasurement separately builds an empty current-value measurement for an
 * asset.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    using System;
    using System.Collections.Generic;

    using Braroro.Elvovia.TC.Libs.Abstractions;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Libs.DataModels;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

    public class SiteStatusPhaseChangeResponse : ScatsResponse
    {
        public override MessageType MessageType
        {
            get { return MessageType.SiteStatus; }
        }

        /// <summary>
        /// Filled by Parse with one entry per four-byte record, in buffer order.
        /// </summary>
        public List<SiteStatusPhaseChange> SiteStatusPhaseChangeList { get; set; }

        /// <summary>
        /// Builds a collection holding a single integer Current measurement for the given asset. It
        /// is stamped with Clock.Now and has no samples.
        /// </summary>
        public static MeasurementCollection ToMeasurement(String assetUid)
        {
            // create a measurement object and fill in the measurement specific information
            return new MeasurementCollection(new[]
            {
                new Measurement
                {
                    Type = MeasurementType.Current,
                    DataType = MeasurementDataType.Integer,
                    MeasurementTime = Clock.Now,
                    AssociatedAsset = assetUid,
                    Samples = new List<Sample>()
                },
            });
        }

        public static Boolean IsSiteStatusPhaseChange(Byte[] response)
        {
            try
            {
                // The 0xFFFE marker is outside the 0 to 3599 timestamp range that
                // SiteStatusDataResponse accepts, so a buffer passes at most one of the two
                // checks. Any exception yields false.
                return ScatsUtils.IsValidMessage(response, MessageType.SiteStatus) && ScatsUtils.WordBytesToUshort(response, 3) == 0xFFFE;
            }
            catch
            {
                return false;
            }
        }

        protected override void Parse(Byte[] response)
        {
            Int32 responseLength = ScatsUtils.GetMessageDataLength(response, 0);
            this.SiteStatusPhaseChangeList = new List<SiteStatusPhaseChange>();

            // Records start after the five header bytes. Each record is two bytes of site id, one
            // phase byte and one lamp byte. For example, three records occupy offsets 5 to 16.
            Int32 j = 5;
            while (j < responseLength)
            {
                SiteStatusPhaseChange ssPhaseChange = new SiteStatusPhaseChange();
                ssPhaseChange.SiteId = ScatsUtils.WordBytesToUshort(response, j, out j);
                UInt16 phaseData = ScatsUtils.ByteToUshort(response, j, out j);

                ssPhaseChange.PhaseData = new PhaseData();
                // Bits 0 to 2 hold the phase, bits 3 to 5 the interval, bit 6 the change-occurred
                // flag, and bit 7 the stretch flag.
                ssPhaseChange.PhaseData.CurrentPhase = (Phase)ScatsUtils.BitsToUshort(phaseData, 0, 3);
                ssPhaseChange.PhaseData.PhaseInterval = (PhaseInterval)ScatsUtils.BitsToUshort(phaseData, 3, 3);
                ssPhaseChange.PhaseData.PhaseChangeOccurrence = ScatsUtils.BitToBool(phaseData, 6);
                ssPhaseChange.PhaseData.StretchPhase = ScatsUtils.BitToBool(phaseData, 7);

                // The lamp byte is cast straight to LampStatus, and the post-increment moves j to
                // the next record.
                ssPhaseChange.LampStatus = (LampStatus)response[j++];

                Logger.Debug($"Site {ssPhaseChange.SiteId} Phase change {ssPhaseChange.PhaseData.CurrentPhase} {ssPhaseChange.PhaseData.PhaseChangeOccurrence}");

                this.SiteStatusPhaseChangeList.Add(ssPhaseChange);
            }
        }
    }
}
