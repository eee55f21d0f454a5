/*
 * Holds one alarm record as settable properties with no logic: its identifier, raise and
 * acknowledgement times, status values, classification flags, a count, user and area identifiers,
 * and free-text remarks.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System;

    public class AlarmInfos
    {
        public uint AlarmId { get; set; }

        public DateTime AlarmDateTime { get; set; }

        public DateTime AcknowledgementDateTime { get; set; }

        public AlarmStatus AlarmStatus { get; set; }

        public AlarmAcknowledgementStatus AcknowledgementStatus { get; set; }

        public bool IsStatusMessage { get; set; }

        public bool IsHiddenAlarm { get; set; }

        public bool IsClearableAlarm { get; set; }

        public bool IsTestSite { get; set; }

        public ushort AlarmCount { get; set; }

        public ushort AcknowledgementUserId { get; set; }

        public ushort AreaNameId { get; set; }

        public string Remarks { get; set; }
    }
}
