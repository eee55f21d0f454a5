namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System;

    using Braroro.Elvovia.TC.Libs.Abstractions;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.CommandParameter;

    /// <summary>
    /// Holds the Link Plan details.
    /// </summary>
    public class LinkPlan : ILocksAndTrims
    {
        /// <summary>
        /// Minimum value of the link plan number.
        /// </summary>
        public const int MinLinkPlanNumber = 1;

        /// <summary>
        /// Maximum value of the link plan number.
        /// </summary>
        public const int MaxLinkPlanNumber = 4;

        /// <summary>
        /// Lists the lock and trim types that SetValue accepts; a new array is built on every read.
        /// </summary>
        public static LocksAndTrimsType[] ValidTypes => new[] { LocksAndTrimsType.LINK_PLAN, LocksAndTrimsType.LINK_PLAN_OFFSET_SELECTION, LocksAndTrimsType.LINK_PLAN_LOCK_DURATION, LocksAndTrimsType.PERMANENT_LINK_PLAN_LOCK };

        /// <summary>
        /// Defaults to setting a plan; SetRemove decides between set and remove only when no plan
        /// exists yet.
        /// </summary>
        public LinkPlanActionType ActionType { get; set; } = LinkPlanActionType.SetLinkPlan;

        /// <summary>
        /// Nullable so a plan can exist without a number; meant to be in
        /// MinLinkPlanNumber..MaxLinkPlanNumber (1..4).
        /// </summary>
        public int? LinkPlanNumber { get; set; }

        /// <summary>
        /// Gets or sets link Plan Offset selection.
        /// </summary>
        public LinkPlanOffsetSelection OffsetSelection { get; set; }

        /// <summary>
        /// Gets or sets duration of the link plan lock.
        /// </summary>
        public int LinkPlanLockDuration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether link plan.
        /// </summary>
        public bool PermanentLinkPlanLock { get; set; }

        /// <summary>
        /// Returns false for types this class does not handle; an offset selection that does not
        /// parse throws ValidationException instead of returning false.
        /// </summary>
        public bool SetValue(LocksAndTrimsType type, object value)
        {
            switch(type)
            {
                case LocksAndTrimsType.LINK_PLAN:
                    LinkPlanNumber = (int)value;
                    break;
                case LocksAndTrimsType.LINK_PLAN_OFFSET_SELECTION:
                    // Trimmed and upper-cased before parsing, so the text " a " matches the member
                    // A, while a null value is rejected.
                    if (value != null && Enum.TryParse(value.ToString().Trim().ToUpper(), out LinkPlanOffsetSelection selection))
                    {
                        OffsetSelection = selection;
                    }
                    else
                    {
                        throw new ValidationException($"Locks And Trims Command Parameter {type.ToString()}=\"{value}\" not supported");
                    }
                    break;
                case LocksAndTrimsType.LINK_PLAN_LOCK_DURATION:
                    LinkPlanLockDuration = (int)value;
                    break;
                case LocksAndTrimsType.PERMANENT_LINK_PLAN_LOCK:
                    PermanentLinkPlanLock = (bool)value;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// An existing plan keeps its action type and removeAction is ignored; only a newly created
        /// plan takes Remove or Set from the flag.
        /// </summary>
        public static LinkPlan SetRemove(LinkPlan plan, bool removeAction)
        {
            var actionType = plan != null ? plan.ActionType : (removeAction ? LinkPlanActionType.RemoveLinkPlanLock : LinkPlanActionType.SetLinkPlan);
            plan = plan ?? new LinkPlan();
            plan.ActionType = actionType;
            return plan;
        }
    }
}
