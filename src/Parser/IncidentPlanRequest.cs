/*
 * Builds incident plan request bodies whose layout depends on ActionType. SetParameters fills the
 * properties from type-tagged values, and Flags combines the message-sequence bits with the
 * action. GetMessageBody then appends only the fields each action needs, in a fixed order.
 * ValidationError chains range and length checks and returns the first failure, or null.
 */
using System;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.CommandParameter;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class IncidentPlanRequest : ScatsRequest
    {
        private const int MaxActionNumber = 64999;
        private const int MaxIncidentNameLength = 31;
        private const int MaxDuration = 10080; // minutes in 7 days
        private const int MaxCommentLength = 79;

        public override MessageType MessageType => MessageType.IncidentPlan;
        public override string MinScatsVersionSuppported => "6.5.4.5";

        public byte Session { get; set; }
        public bool IsNotFirstMessage { get; set; }
        public bool IsLastMessage { get; set; }
        public IncidentPlanActionType ActionType { get; set; }
        public byte UserId { get; set; }
        public ushort OnActionNumber { get; set; }
        public ushort OffActionNumber { get; set; }
        public uint IncidentPlanId { get; set; }
        public string IncidentPlanName { get; set; }
        public ushort DurationInMinutes { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Null values are skipped, and values that fail to parse leave the property as it was;
        /// only REQUEST_TYPE logs a warning. Both REQUEST_TYPE and ACTIVE set ActionType, so
        /// whichever tuple comes later in the array wins.
        /// </summary>
        public void SetParameters(Tuple<IncidentPlanType, object>[] values)
        {
            foreach (var tuple in values)
            {
                if (tuple.Item2 == null)
                {
                    continue;
                }

                var strValue = tuple.Item2.ToString();
                switch (tuple.Item1)
                {
                    case IncidentPlanType.REQUEST_TYPE:
                        // Enum.TryParse also accepts numeric text, so Enum.IsDefined is needed to
                        // reject numbers that name no member. Upper-casing lets lower-case names
                        // match.
                        if (tuple.Item2 == null || !Enum.TryParse(strValue.ToUpper(), out IncidentPlanActionType actionType) || !Enum.IsDefined(typeof(IncidentPlanActionType), actionType))
                        {
                            Logger.Warn($"Incident Plan Request: parameter {tuple.Item1} \"{tuple.Item2} not valid");
                            continue;
                        }
                        ActionType = actionType;
                        break;
                    case IncidentPlanType.ON_ACTION:
                        if (ushort.TryParse(strValue, out ushort onAction))
                        {
                            OnActionNumber = onAction;
                        }
                        break;
                    case IncidentPlanType.OFF_ACTION:
                        if (ushort.TryParse(strValue, out ushort offAction))
                        {
                            OffActionNumber = offAction;
                        }
                        break;
                    case IncidentPlanType.INCIDENT_PLAN_ID:
                        if (uint.TryParse(strValue, out uint planId))
                        {
                            IncidentPlanId = planId;
                        }
                        break;
                    case IncidentPlanType.INCIDENT_PLAN_NAME:
                        IncidentPlanName = strValue;
                        break;
                    case IncidentPlanType.DURATION:
                        if (ushort.TryParse(strValue, out ushort duration))
                        {
                            DurationInMinutes = duration;
                        }
                        break;
                    case IncidentPlanType.COMMENT:
                        Comment = strValue;
                        break;
                    case IncidentPlanType.ACTIVE:
                        // A direct unboxing cast: a value that is not a boxed bool throws
                        // InvalidCastException instead of being skipped.
                        var isActive = (bool)tuple.Item2;
                        ActionType = isActive ? IncidentPlanActionType.APPLY_INCIDENT_PLAN : IncidentPlanActionType.REMOVE_INCIDENT_PLAN;
                        break;
                }
            }
        }

        private bool UpdateAction => ActionType == IncidentPlanActionType.UPDATE_DATA || ActionType == IncidentPlanActionType.DELETE_PLAN;

        /// <summary>
        /// Bit 0 marks a follow-on message and bit 1 the last one. Update and delete actions set
        /// 0x40, while other actions OR in their enum number unshifted. A last, first-sent message
        /// deleting a plan gives 0b01000010, which is 0x42.
        /// </summary>
        private byte Flags => (byte)((IsNotFirstMessage ? 0b00000001 : 0) | (IsLastMessage ? 0b00000010 : 0) | (UpdateAction ? 0b01000000 : (byte)ActionType));

        protected override byte[] GetMessageBody()
        {
            var bytes = new System.Collections.Generic.List<byte> { Session, Flags };

            // Relies on enum order: only actions declared after CLEAR_ERROR_FLAGS carry the user
            // byte.
            if (ActionType > IncidentPlanActionType.CLEAR_ERROR_FLAGS) // From 2 and above - REQUEST_ACTION_DATA blind send UserId = 0
            {
                bytes.Add(ActionType == IncidentPlanActionType.REQUEST_ACTION_DATA ? (byte)0 : UserId);
            }

            if (ActionType == IncidentPlanActionType.APPLY_INCIDENT_PLAN ||
                ActionType == IncidentPlanActionType.CLEAR_ERROR_FLAGS ||
                ActionType == IncidentPlanActionType.REQUEST_ACTION_DATA) // ON_ACTION for Clear error flags overrides to 0
            {
                bytes.AddRange(ScatsUtils.UshortToWordBytes(ActionType == IncidentPlanActionType.CLEAR_ERROR_FLAGS ? (ushort)0 : OnActionNumber));
            }

            if (ActionType == IncidentPlanActionType.REMOVE_INCIDENT_PLAN)
            {
                bytes.AddRange(ScatsUtils.UshortToWordBytes(OffActionNumber));
            }

            // Delete and update share flag 0x40, so this byte carries the difference: 4 for
            // delete, 5 for update.
            if (ActionType == IncidentPlanActionType.DELETE_PLAN)
            {
                bytes.Add(4); // RTC6 message says sending wrong value, 5, but customer mail says 0x04
            }
            else if (ActionType == IncidentPlanActionType.UPDATE_DATA)
            {
                bytes.Add(5);
            }

            // REQUEST_ACTION_DATA is not in this list, so it sends no plan id.
            if (ActionType == IncidentPlanActionType.REMOVE_INCIDENT_PLAN ||
                ActionType == IncidentPlanActionType.APPLY_INCIDENT_PLAN ||
                ActionType == IncidentPlanActionType.CLEAR_ERROR_FLAGS ||
                UpdateAction)
            {
                bytes.AddRange(ScatsUtils.UintToDoubleWordBytes(IncidentPlanId));
            }

            if (ActionType == IncidentPlanActionType.UPDATE_DATA)
            {
                // An update sends the name and comment as zero-terminated strings, with the
                // on-action between the name and the off-action.
                bytes.AddRange(ScatsUtils.StringToBytesWithZeroEnding(IncidentPlanName));
                bytes.AddRange(ScatsUtils.UshortToWordBytes(OnActionNumber));
            }

            if (ActionType == IncidentPlanActionType.APPLY_INCIDENT_PLAN ||
                ActionType == IncidentPlanActionType.REQUEST_ACTION_DATA || 
                ActionType == IncidentPlanActionType.UPDATE_DATA)
            {
                bytes.AddRange(ScatsUtils.UshortToWordBytes(OffActionNumber));
            }

            if (ActionType == IncidentPlanActionType.APPLY_INCIDENT_PLAN)
            {
                bytes.AddRange(ScatsUtils.UshortToWordBytes(DurationInMinutes));
            }

            if (ActionType == IncidentPlanActionType.UPDATE_DATA)
            {
                bytes.AddRange(ScatsUtils.StringToBytesWithZeroEnding(Comment));
            }

            // For CLEAR_ERROR_FLAGS the result is session, flags, a zero 2-byte on-action and the
            // 4-byte plan id, 8 bytes in all. None of the other blocks apply to it.
            return bytes.ToArray();
        }

        /// <summary>
        /// The first non-null message wins, so later checks run only when earlier ones pass. A name
        /// is required only for UPDATE_DATA, but the 31-character limit is checked for every
        /// action.
        /// </summary>
        protected override string ValidationError()
        {
            return ScatsValidation.UserIdValidation(UserId) ??
                   ScatsValidation.RangeValuesValidation(OnActionNumber, 0, MaxActionNumber, nameof(OnActionNumber)) ??
                   ScatsValidation.RangeValuesValidation(OffActionNumber, 0, MaxActionNumber, nameof(OffActionNumber)) ??
                   (ActionType == IncidentPlanActionType.UPDATE_DATA ? ScatsValidation.NotNullOrEmptyValidation(IncidentPlanName, nameof(IncidentPlanName)) : null) ??
                   ScatsValidation.MaxLengthValidation(IncidentPlanName, MaxIncidentNameLength, nameof(IncidentPlanName)) ??
                   ScatsValidation.RangeValuesValidation(DurationInMinutes, 0, MaxDuration, nameof(DurationInMinutes)) ??
                   ScatsValidation.MaxLengthValidation(Comment, MaxCommentLength, nameof(Comment));
        }
    }
}
