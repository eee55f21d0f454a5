/*
 * Builds and validates the binary body of a locks-and-trims command. SetParameters takes (type,
 * value) pairs. It applies the active and removal flags directly and hands every other pair to one
 * of four lock groups: cycle length, subsystem plan, link plan or marriage/divorce. A group is
 * created the first time a pair needs it. GetMessageBody writes a header that addresses either one
 * site or a region and subsystem, then a flags byte naming the groups present, then one section
 * for each non-null group. ValidationError checks addressing, user id and then each group, and
 * returns the first error message or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.CommandParameter;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class LocksAndTrimsRequest : ScatsRequest
    {
        /// <summary>
        /// Largest finite lock duration that validation accepts. Durations travel as 16-bit words,
        /// so the next value, 65535, is kept free to mean a permanent lock.
        /// </summary>
        public const int MaxDuration = 65534;
        /// <summary>
        /// Written in place of the stored duration whenever a group's permanent flag is set, so the
        /// stored duration is ignored in that case.
        /// </summary>
        public const int PermanentDurationValue = 65535;

        public override string MinScatsVersionSuppported => "6.9.3";
        public override MessageType MessageType => MessageType.LocksAndTrims;
        public ushort SequenceNumber { get; set; }
        public ushort UserId { get; set; }
        /// <summary>
        /// A non-zero SiteId selects site addressing in both the body and validation. Zero selects
        /// region name plus subsystem number instead.
        /// </summary>
        public ushort SiteId { get; set; }

        public string RegionName { get; set; }
        public ushort SubsystemNumber { get; set; }
        public CycleLength CycleLength { get; set; }
        public SubsystemPlan SubsystemPlan { get; set; }
        public LinkPlan LinkPlan { get; set; }
        public MarriageDivorce MarriageDivorce { get; set; }
        public bool Active { get; set; }

        /// <summary>
        /// Each pair is handled inside its own try, so a value of the wrong type (a failed cast) or
        /// a failing SetValue is logged as a warning and skipped. The remaining pairs are still
        /// applied.
        /// </summary>
        public void SetParameters(Tuple<LocksAndTrimsType, object>[] values)
        {
            // The removal flags are only recorded during the loop and applied after it. This means
            // SetRemove sees the plan as built by all other pairs, whatever their order in the
            // array. If a removal type appears more than once, the last value wins.
            bool? removeSubsystemPlanLock = null;
            bool? removeLinkPlanLock = null;

            foreach (var item in values)
            {
                try
                {
                    switch (item.Item1)
                    {
                        case LocksAndTrimsType.REMOVE_SUBSYSTEM_PLAN_LOCK:
                            removeSubsystemPlanLock = (bool)item.Item2;
                            break;

                        case LocksAndTrimsType.REMOVE_LINK_PLAN_LOCK:
                            removeLinkPlanLock = (bool)item.Item2;
                            break;

                        case LocksAndTrimsType.ACTIVE:
                            Active = (bool)item.Item2;
                            break;

                        default:
                            // Any other type goes to the group that accepts it, which is created
                            // if needed. A type no group accepts gives null, and the
                            // null-conditional call ignores it silently.
                            GetValidProperty(item.Item1)?.SetValue(item.Item1, item.Item2);
                            break;
                    }
                }
                catch (Exception exp)
                {
                    Logger.Warn($"Locks And Trims Command Parameter {item.Item1}=\" {item.Item2}\" (site \"{SiteId}\") not valid: {exp.Message}", exp);
                }
            }

            // SetRemove receives the current plan, which is still null if no other pair created
            // it. Its return value replaces the property.
            if (removeSubsystemPlanLock != null)
            {
                SubsystemPlan = SubsystemPlan.SetRemove(SubsystemPlan, (bool)removeSubsystemPlanLock);
            }
            if (removeLinkPlanLock != null)
            {
                LinkPlan = LinkPlan.SetRemove(LinkPlan, (bool)removeLinkPlanLock);
            }
        }

        /// <summary>
        /// Groups are checked in a fixed order: cycle length, subsystem plan, link plan, then
        /// marriage/divorce. A type listed by more than one group goes to the first of them. The
        /// null-coalescing assignment creates the group once, so later pairs of the same group add
        /// to the same instance.
        /// </summary>
        private ILocksAndTrims GetValidProperty(LocksAndTrimsType type)
        {
            if (CycleLength.ValidTypes.Contains(type))
            {
                return CycleLength ?? (CycleLength = new CycleLength());
            }
            if (SubsystemPlan.ValidTypes.Contains(type))
            {
                return SubsystemPlan ?? (SubsystemPlan = new SubsystemPlan());
            }
            if (LinkPlan.ValidTypes.Contains(type))
            {
                return LinkPlan ?? (LinkPlan = new LinkPlan());
            }
            if (MarriageDivorce.ValidTypes.Contains(type))
            {
                return MarriageDivorce ?? (MarriageDivorce = new MarriageDivorce());
            }
            return null;
        }

        protected override Byte[] GetMessageBody()
        {
            // The body starts with the sequence number truncated to one byte.
            var messageBodyList = new List<byte>
            {
                (byte)SequenceNumber
            };

            // The second byte is 1 for site addressing and 0 for region addressing. The user id
            // byte follows it.
            var isRegionSiteId = SiteId != 0;
            messageBodyList.Add((byte)(isRegionSiteId ? 1 : 0));
            messageBodyList.Add((byte)UserId);

            // Region addressing writes the region name, converted with MaxRegionNameLength as the
            // limit, and the subsystem number as one byte. Site addressing writes SiteId as a word
            // instead.
            if (!isRegionSiteId)
            {
                messageBodyList.AddRange(ScatsUtils.StringToBytes(RegionName, ScatsConstants.MaxRegionNameLength));
                messageBodyList.Add((byte)SubsystemNumber);
            }
            else
            {
                messageBodyList.AddRange(ScatsUtils.UshortToWordBytes(SiteId));
            }
            // The flags byte tells the receiver which optional sections follow. The sections below
            // are written in the same order as the flag bits, so the two must change together.
            messageBodyList.Add(Flags);

            if (CycleLength != null)
            {
                int timingPlan;
                // A non-zero plan number takes precedence over seconds. Plans above 20 are shifted
                // down by 20, so plan 25 is sent as 5, while plans 1 to 20 are sent unchanged.
                if (CycleLength.CycleLengthPlan != 0)
                {
                    timingPlan = CycleLength.CycleLengthPlan;
                    if (timingPlan > 20)
                    {
                        timingPlan = timingPlan - 20; // different encodings 4 and 16 base cycle time
                    }
                }
                else
                {
                    // When no plan number is set, the cycle length in seconds is written directly
                    // into the same word.
                    timingPlan = CycleLength.CycleLengthInSeconds;
                }
                messageBodyList.AddRange(ScatsUtils.UshortToWordBytes((ushort)timingPlan));

                // The duration stays 0 when the sent value is 0. So plan 0 with 0 seconds writes
                // two zero words, even if a lock duration is stored.
                var cycleLockDuration = 0;
                if (timingPlan != 0)
                {
                    cycleLockDuration = CycleLength.PermanentCycleLengthLock ? PermanentDurationValue : CycleLength.CycleLengthLockDuration;
                }
                messageBodyList.AddRange(ScatsUtils.UshortToWordBytes((ushort)cycleLockDuration));
            }

            if (SubsystemPlan != null)
            {
                ushort plan = 0;
                var duration = 0;
                // Every action writes one plan byte and one duration word, so this section is
                // always three bytes long.
                switch (SubsystemPlan.ActionType)
                {
                    case SubsystemPlanActionType.ActiveSubsystemPlan:
                        // ActiveSubsystemPlan sends the enum's own numeric value as the plan byte,
                        // with duration 0.
                        plan = (ushort)SubsystemPlan.ActionType;
                        break;
                    case SubsystemPlanActionType.SetSubsystemPlan:
                        // Plan numbers are sent one higher than stored: plan 3 is written as byte
                        // 4, and the validated range 1 to 16 becomes 2 to 17.
                        plan = (ushort)(SubsystemPlan.SubsystemPlanNumber + 1);
                        duration = SubsystemPlan.PermanentSubsystemPlanLock ? PermanentDurationValue : SubsystemPlan.SubsystemPlanLockDuration;
                        break;
                    // RemoveSubsystemPlanLock, like any action not listed here, leaves both plan
                    // and duration at 0.
                    case SubsystemPlanActionType.RemoveSubsystemPlanLock:
                        break;
                }

                messageBodyList.Add((byte)plan);
                messageBodyList.AddRange(ScatsUtils.UshortToWordBytes((ushort)duration));
            }

            if (LinkPlan != null)
            {
                ushort plan = 0;
                var duration = 0;
                switch (LinkPlan.ActionType)
                {
                    case LinkPlanActionType.ActiveLinkPlan:
                        plan = (ushort)LinkPlan.ActionType;
                        break;
                    case LinkPlanActionType.SetLinkPlan:
                        plan = (ushort)(LinkPlan.LinkPlanNumber + 1);
                        duration = LinkPlan.PermanentLinkPlanLock ? PermanentDurationValue : LinkPlan.LinkPlanLockDuration;
                        break;
                    case LinkPlanActionType.RemoveLinkPlanLock:
                        break;
                }
                // Offset selection is packed into bit 6 and above of the plan byte. For example,
                // SetLinkPlan with plan 3 and offset selection 2 sends (3+1) | (2<<6) = 0x84.
                var offset = ((int)LinkPlan.OffsetSelection) << 6;
                plan |= (ushort)offset;

                messageBodyList.Add((byte)plan);
                messageBodyList.AddRange(ScatsUtils.UshortToWordBytes((ushort)duration));
            }

            if (MarriageDivorce != null)
            {
                // Validation makes sure MarriageDivorceSelection has a value.
                messageBodyList.Add((byte)MarriageDivorce.MarriageDivorceSelection.Value);
                // This section is one selection byte followed by a duration word, with 65535
                // replacing the duration for a permanent lock.
                var duration = MarriageDivorce.PermanentMarriageDivorceLock ? PermanentDurationValue : MarriageDivorce.MarriageDivorceLockDuration;
                messageBodyList.AddRange(ScatsUtils.UshortToWordBytes((ushort)duration));
            }

            return messageBodyList.ToArray();
        }

        /// <summary>
        /// Bit 0 means cycle length, bit 1 subsystem plan, bit 2 link plan, and bit 3
        /// marriage/divorce. For example, having only cycle length and link plan gives 0b0101 = 5.
        /// </summary>
        private byte Flags
        {
            get
            {
                int flags = 0;
                flags |= (CycleLength == null) ? 0 : 1 << 0;
                flags |= (SubsystemPlan == null) ? 0 : 1 << 1;
                flags |= (LinkPlan == null) ? 0 : 1 << 2;
                flags |= (MarriageDivorce == null) ? 0 : 1 << 3;
                return (byte)flags;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first message. Region name and subsystem number are
        /// checked only when SiteId is 0. After them come user id and then each group in the same
        /// order the body writes them. Null means the request is valid.
        /// </summary>
        protected override string ValidationError()
        {
            var retVal = ScatsValidation.SiteIdValidation(SiteId, false);
            if (retVal is null)
            {
                retVal = SiteId == 0 ? ScatsValidation.RegionNameValidation(RegionName, true) : null;
                if (retVal is null)
                {
                    retVal = SiteId == 0 ? ScatsValidation.SubsystemNumberValidation(SubsystemNumber, true) : null;
                    if (retVal is null)
                    {
                        retVal = ScatsValidation.UserIdValidation(UserId) ??
                                CyclePlanValidation() ??
                                SubsystemPlanValidation() ??
                                LinkPlanValidation() ??
                                (MarriageDivorce is null ? null : ScatsValidation.NotNullValidation(MarriageDivorce.MarriageDivorceSelection, nameof(MarriageDivorce.MarriageDivorceSelection))) ??
                                MariageDivorceLockTimeValidation();
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// A missing group or a permanent lock skips the check, because in the permanent case the
        /// body writes 65535 instead of the stored duration. Otherwise the duration must be 0 to
        /// 65534, or exactly 65535.
        /// </summary>
        private string MariageDivorceLockTimeValidation()
        {
            if (MarriageDivorce is null || MarriageDivorce.PermanentMarriageDivorceLock)
            {
                return null;
            }
            return ScatsValidation.RangeAndSpecificValueValidation(MarriageDivorce.MarriageDivorceLockDuration, 0, MaxDuration, PermanentDurationValue, nameof(MarriageDivorce.MarriageDivorceLockDuration));
        }

        /// <summary>
        /// SetLinkPlan requires a link plan number, and it must be 1 to 4. The duration check runs
        /// for every non-permanent link plan, even for actions whose body section sends duration 0.
        /// </summary>
        private string LinkPlanValidation()
        {
            string retVal = null;
            if (LinkPlan != null)
            {
                if (LinkPlan.ActionType == LinkPlanActionType.SetLinkPlan)
                {
                    // NotNullValidation runs first so that .Value is reached only when a number is
                    // present.
                    retVal = ScatsValidation.NotNullValidation(LinkPlan.LinkPlanNumber, nameof(LinkPlan.LinkPlanNumber)) ??
                             ScatsValidation.RangeValuesValidation(LinkPlan.LinkPlanNumber.Value, 1, 4, nameof(LinkPlan.LinkPlanNumber)); ;
                }

                if (retVal is null && !LinkPlan.PermanentLinkPlanLock)
                {
                    retVal = ScatsValidation.RangeAndSpecificValueValidation(LinkPlan.LinkPlanLockDuration, 0, MaxDuration, PermanentDurationValue, nameof(LinkPlan.LinkPlanLockDuration));
                }
            }

            return retVal;
        }

        /// <summary>
        /// This follows the same pattern as the link plan check, but the SetSubsystemPlan plan
        /// number range is 1 to 16.
        /// </summary>
        private string SubsystemPlanValidation()
        {
            string retVal = null;
            if (SubsystemPlan != null)
            {
                if (SubsystemPlan.ActionType == SubsystemPlanActionType.SetSubsystemPlan)
                {
                    retVal = ScatsValidation.NotNullValidation(SubsystemPlan.SubsystemPlanNumber, nameof(SubsystemPlan.SubsystemPlanNumber)) ??
                             ScatsValidation.RangeValuesValidation(SubsystemPlan.SubsystemPlanNumber.Value, 1, 16, nameof(SubsystemPlan.SubsystemPlanNumber));
                }

                if (retVal is null && !SubsystemPlan.PermanentSubsystemPlanLock)
                {
                    retVal = ScatsValidation.RangeAndSpecificValueValidation(SubsystemPlan.SubsystemPlanLockDuration, 0, MaxDuration, PermanentDurationValue, "SubsystemPlan.SubsystemPlanLockTime");
                }
            }

            return retVal;
        }

        /// <summary>
        /// A non-zero plan number must be 1 to 36, for example 25, which the body sends as 5.
        /// Otherwise the seconds value must be 0 to 240. The lock duration is range-checked only
        /// when the lock is not permanent.
        /// </summary>
        private string CyclePlanValidation()
        {
            if (CycleLength is null)
            {
                return null;
            }

            var retVal = CycleLength.CycleLengthPlan != 0 ? ScatsValidation.RangeValuesValidation(CycleLength.CycleLengthPlan, 1, 36, nameof(CycleLength.CycleLengthPlan)) :
                                                           ScatsValidation.RangeValuesValidation(CycleLength.CycleLengthInSeconds, 0, 240, nameof(CycleLength.CycleLengthInSeconds));
            if (retVal != null)
            {
                return retVal;
            }

            if (!CycleLength.PermanentCycleLengthLock)
            {
                retVal = ScatsValidation.RangeAndSpecificValueValidation(CycleLength.CycleLengthLockDuration, 0, MaxDuration, PermanentDurationValue, nameof(CycleLength.CycleLengthLockDuration));
            }
            return retVal;
        }
    }
}
