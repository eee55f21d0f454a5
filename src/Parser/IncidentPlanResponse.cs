/*
 * Decodes incident plan replies. After offset 3 it reads a session byte and a flags byte holding
 * the sequence bits and the response type, then branches on the type. Status updates are parsed
 * from ASCII text into ActionData by GetActionData. Full updates and request-data replies are read
 * as binary records into IncidentPlanList, with GetStatus decoding each record's variable-length
 * status field. A single offset is passed through every helper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class IncidentPlanResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.IncidentPlan;
        public override string MinScatsVersionSuppported => "6.5.4.5";

        public int Session { get; set; } // 1 byte SESSION + 1 Byte PAD

        public bool IsNotFirstMessage { get; set; }
        public bool IsLastMessage { get; set; }

        public IncidentPlanResponseType ResponseType { get; set; }

        public List<IncidentPlanSourceActions> ActionData { get; set; }
        public List<IncidentPlan> IncidentPlanList { get; set; }

        protected override void Parse(byte[] response)
        {
            int iRes = 3;

            Session = ScatsUtils.ByteToUshort(response, iRes, out iRes); // 1 byte Session + 1 byte Pad
            var flags = ScatsUtils.ByteToUshort(response, iRes, out iRes); // Flags

            IsNotFirstMessage = ScatsUtils.BitToBool(flags, 0);
            IsLastMessage = ScatsUtils.BitToBool(flags, 1);
            // The response type is a bit field of the flags byte, cast straight to the enum; it
            // alone picks the branch below.
            ResponseType = (IncidentPlanResponseType)ScatsUtils.BitsToUshort(flags, 3, 2);

            var responseLength = Math.Min(ScatsUtils.GetMessageDataLength(response, 0), response.Length); // Get resonse length from data header, - 3 for Pollid, MessageType and Length

            // In the text branch, Math.Max keeps the length at zero rather than negative when the
            // header length ends before the current offset.
            if (ResponseType == IncidentPlanResponseType.StatusUpdate)
            {
                // ASCII string
                ActionData = GetActionData(Encoding.ASCII.GetString(response, iRes, Math.Max(0, responseLength - iRes)));
            }
            else
            {
                IncidentPlanList = new List<IncidentPlan>();
                if (ResponseType == IncidentPlanResponseType.FullUpdate)
                {
                    iRes++; // 1 byte PAD
                }

                // These are the smallest possible records. A full update is an empty name's
                // terminator, a 4-byte id, two 2-byte actions, a status byte and an empty
                // comment's terminator: 1+4+2+2+1+1 = 11. A request-data record is 4+1+2 = 7.
                var minRecordLength = ResponseType == IncidentPlanResponseType.FullUpdate ? 11 : 7;
                while (iRes < responseLength && iRes + minRecordLength <= response.Length)
                {
                    var incidentPlan = new IncidentPlan();
                    if (ResponseType == IncidentPlanResponseType.FullUpdate)
                    {
                        incidentPlan.IncidentPlanName = ScatsUtils.BytesToStringWithZeroEnding(response, iRes, out iRes);
                        incidentPlan.IncidentPlanId = ScatsUtils.DoubleWordBytesToUint(response, iRes, out iRes);
                        incidentPlan.OnAction = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);
                        incidentPlan.OffAction = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);
                        incidentPlan.Status = GetStatus(response, iRes, out iRes);
                        incidentPlan.Comment = ScatsUtils.BytesToStringWithZeroEnding(response, iRes, out iRes);
                    }
                    else if (ResponseType == IncidentPlanResponseType.RequestData)
                    {
                        incidentPlan.IncidentPlanId = ScatsUtils.DoubleWordBytesToUint(response, iRes, out iRes); // 4 Bytes
                        incidentPlan.Status = GetStatus(response, iRes, out iRes);
                        incidentPlan.Duration = ScatsUtils.WordBytesToUshort(response, iRes, out iRes); // 2 Bytes
                    }

                    IncidentPlanList.Add(incidentPlan);
                }
            }
        }

        /// <summary>
        /// Reads the status byte and returns, through iResToIncrease, the offset past any extra
        /// bytes. Bits 1 and 2, when set, each pull one more byte that counts as true only when it
        /// equals 1; when clear, the matching property keeps its default. For status 0b00000110
        /// followed by bytes 1 and 0, RegionTimeout is true, RegionActionDataError is false, and
        /// three bytes are consumed.
        /// </summary>
        private static IncidentPlanStatus GetStatus(byte[] response, int iRes, out int iResToIncrease)
        {
            var retVal = new IncidentPlanStatus();
            var bit = 0;
            var statusBits = ScatsUtils.ByteToUshort(response, iRes, out iResToIncrease); // 1 byte status in multiple bits
            retVal.IncidentOn = ScatsUtils.BitToBool(statusBits, bit++); 
            if (ScatsUtils.BitToBool(statusBits, bit++))
            {
                retVal.RegionTimeout = ScatsUtils.ByteToUshort(response, iResToIncrease, out iResToIncrease) == 1; // For some reason - 0x1 = true, not the expected return of 0x0 = true
            }
            if (ScatsUtils.BitToBool(statusBits, bit++))
            {
                retVal.RegionActionDataError = ScatsUtils.ByteToUshort(response, iResToIncrease, out iResToIncrease) == 1; // For some reason - 0x1 = true, not the expected return of 0x0 = true
            }
            retVal.RegionWait = ScatsUtils.BitToBool(statusBits, bit++);
            retVal.CentralManagerTimeout = ScatsUtils.BitToBool(statusBits, bit++);
            retVal.CentralManagerActionDataError = ScatsUtils.BitToBool(statusBits, bit++);
            retVal.CentralManagerWait = ScatsUtils.BitToBool(statusBits, bit);
            return retVal;
        }

        /// <summary>
        /// Parses the status text into sources, each holding numbered action lists of actions. A
        /// source name runs to the first colon and is followed by ": ". Each list is "number:time
        /// constraint", a NUL, then NUL-separated "action;comment" entries, with a second NUL
        /// closing the list. Text missing a colon makes IndexOf return -1, and Substring then
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static List<IncidentPlanSourceActions> GetActionData(string str)
        {
            var ret = new List<IncidentPlanSourceActions>();
            var data = str.EndsWith("\n") ? str.Substring(0, str.Length - 1) : str;
            while (data.Length > 0)
            {
                var src = new IncidentPlanSourceActions();
                var sepIndex = data.IndexOf(":", System.StringComparison.Ordinal);
                var sourcePart = data.Substring(0, sepIndex);
                // A source containing "region" in any case is a region, named by the text after
                // its first seven characters; any other source is taken as the central manager.
                src.SourceType = (sourcePart.ToLower().Contains("region")) ? SourceType.Region : SourceType.CentralManager;
                if (src.SourceType == SourceType.Region)
                {
                    src.RegionName = sourcePart.Substring(7);
                }

                data = data.Substring(sepIndex + 2); // ":" + " "
                while (data.Length > 0)
                {
                    sepIndex = data.IndexOf(":", System.StringComparison.Ordinal);

                    if(!int.TryParse(data.Substring(0, sepIndex), out var actionListNumber))
                    {
                        break; // Empty ActionList
                    }

                    var actionList = new IncidentPlanActionList
                    {
                        ActionListNumber = actionListNumber
                    };

                    data = data.Substring(sepIndex + 1);
                    var iDelim = data.IndexOf("\0", System.StringComparison.Ordinal);
                    // A NUL at index 0 leaves the time constraint unset. With no NUL at all,
                    // iDelim + 1 is 0 and the text is kept whole.
                    if (iDelim > 0)
                    {
                        actionList.TimeConstraint = int.Parse(data.Substring(0, iDelim));
                    }
                    data = data.Substring(iDelim + 1);
                    // Example: after "12:", the text "30\0A1;c1\0A2\0\0" gives time constraint 30,
                    // action A1 with comment c1, then A2 without one. The trailing NUL pair ends
                    // the list.
                    while (data.Length > 0)
                    {
                        var action = new IncidentPlanAction();
                        iDelim = data.IndexOf("\0", System.StringComparison.Ordinal);
                        // With no further NUL, the rest of the text is one entry; a ";" at index 0
                        // is not treated as a separator.
                        iDelim = iDelim > 0 ? iDelim : data.Length;
                        var actionCommentPart = data.Substring(0, iDelim);
                        var iSep = actionCommentPart.IndexOf(";", System.StringComparison.Ordinal);

                        action.Action = iSep > 0
                            ? actionCommentPart.Substring(0, iSep)
                            : actionCommentPart;

                        if (iSep > 0)
                        {
                            action.Comment = actionCommentPart.Substring(iSep + 1);
                        }

                        actionList.Actions.Add(action);

                        data = iDelim + 1 < data.Length ? data.Substring(iDelim + 1) : "";
                        if ((data.Length > 0) && (data.Substring(0, 1) == "\0"))
                        {
                            data = data.Length > 1 ? data.Substring(1) : "";
                            break; // Remove first delimeter(0x00)
                        }
                    }

                    src.ActionList.Add(actionList);
                }
                ret.Add(src);
            }
            return ret;
        }
    }
}
