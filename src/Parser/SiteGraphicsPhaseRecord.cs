/*
 * Parses a Phase record body into PhaseDetail entries, each made of a name field, the signal
 * groups tied to that phase and a closing '%' delimiter. Parsing stops at the first byte that
 * equals a defined SiteGraphicsRecordType, because that byte starts the next record. The index
 * after the last phase is handed back so the response loop can continue from there.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class SiteGraphicsPhaseRecord:SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.Phase;

        public override ushort MinRecordBodyLength => 4;

        public List<PhaseDetail> Phases { get; set; }

        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            int i = iRecordBody;
            // A new list is made on every call, so parsing twice keeps only the latest phases.
            Phases = new List<PhaseDetail>();
            while (i < response.Length)
            {
                // This check runs before each entry, so a phase name cannot start with a byte
                // equal to any record type value.
                if (Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[i]))
                {
                    break;
                }

                string phaseName = response.BytesToStringWithTrailingZero(i, 2, out i).Trim();
                PhaseDetail onePhase = new PhaseDetail();
                onePhase.PhaseName = phaseName;

                // The first character, upper-cased, must name a Phase member, and any second
                // character must be a digit. Otherwise Enum.Parse or int.Parse throws and
                // MergeFrom reports the whole record as invalid. For "a2" the type comes from "A"
                // and PhaseProgressive is 2; for "b" it is 0.
                onePhase.PhaseType = Enum.Parse<Phase>(phaseName.Substring(0, 1).ToUpper());
                onePhase.PhaseProgressive = phaseName.Length > 1 ? int.Parse(phaseName.Substring(1, 1)) : 0;
                string s = "";// DEBUG
                while (response[i] != StringDelimiterChar)
                {
                    // Both 32 and RecordNumberOffset are taken off each signal value, so a read
                    // value of 96 gives signal group 1.
                    int signal = ScatsUtils.ByteToUshort(response, i, out i) - 32 - RecordNumberOffset;    // '<sp>'UshortToSixel     // DEBUG
                    s += signal.ToString() + ", ";
                    onePhase.SignalGroupsAccociated.Add(signal);
                }
                // Steps over the '%' that closed the signal list.
                i++;
                Logger.Debug("Site graphics phase " + onePhase.PhaseName + " type " + onePhase.PhaseType.ToString() + " prog " + onePhase.PhaseProgressive.ToString() + " signals " + s,"Parse");// DEBUG
                Phases.Add(onePhase);
            }
            iResToIncrement = i;
        }

    }
}
