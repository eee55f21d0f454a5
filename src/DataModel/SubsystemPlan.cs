/*
 * Holds a subsystem plan command: which action to take, the plan number, a lock duration and a
 * permanent lock flag. SetValue fills it one typed parameter at a time. SetRemove makes sure a
 * plan object exists and picks its action type.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.CommandParameter;

    public class SubsystemPlan : ILocksAndTrims
    {
        public SubsystemPlanActionType ActionType { get; set; } = SubsystemPlanActionType.SetSubsystemPlan;

        /// <summary>
        /// Null means no plan number has been set.
        /// </summary>
        public int? SubsystemPlanNumber { get; set; }

        /// <summary>
        /// With MaxSubsystemPlanNumber, this gives the range 1 to 16. SetValue does not check this
        /// range.
        /// </summary>
        public const int MinSubsystemPlanNumber = 1;

        public int SubsystemPlanLockDuration { get; set; }

        public bool PermanentSubsystemPlanLock { get; set; }

        public const int MaxSubsystemPlanNumber = 16;

        /// <summary>
        /// A new array is returned on every read, so changing it does not affect later reads.
        /// </summary>
        public static LocksAndTrimsType[] ValidTypes => new[] { LocksAndTrimsType.SUBSYSTEM_PLAN, LocksAndTrimsType.SUBSYSTEM_PLAN_LOCK_DURATION, LocksAndTrimsType.PERMANENT_SUBSYSTEM_PLAN_LOCK };

        /// <summary>
        /// Stores the value in the property that matches type and returns true. Any type outside
        /// ValidTypes returns false and changes nothing. The casts unbox, so value must be a boxed
        /// int or bool of exactly that kind: a boxed long or a string throws InvalidCastException,
        /// and null throws NullReferenceException.
        /// </summary>
        public bool SetValue(LocksAndTrimsType type, object value)
        {
            switch (type)
            {
                case LocksAndTrimsType.SUBSYSTEM_PLAN:
                    SubsystemPlanNumber = (int)value;
                    return true;

                case LocksAndTrimsType.SUBSYSTEM_PLAN_LOCK_DURATION:
                    SubsystemPlanLockDuration = (int)value;
                    return true;

                case LocksAndTrimsType.PERMANENT_SUBSYSTEM_PLAN_LOCK:
                    PermanentSubsystemPlanLock = (bool)value;
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// If plan is null, a new plan is created with RemoveSubsystemPlanLock when removeAction is
        /// true, or ActiveSubsystemPlan when it is false. An existing plan keeps its own
        /// ActionType, and removeAction is ignored. For example, passing null and true returns a
        /// new plan set to remove the lock.
        /// </summary>
        public static SubsystemPlan SetRemove(
          SubsystemPlan plan,
          bool removeAction)
        {
            // The action type is worked out before plan is replaced, because the null check
            // decides which branch applies.
            SubsystemPlanActionType subsystemPlanActionType = plan == null ? (removeAction ? SubsystemPlanActionType.RemoveSubsystemPlanLock : SubsystemPlanActionType.ActiveSubsystemPlan) : plan.ActionType;
            if (plan == null)
            {
                plan = new SubsystemPlan();
            }
            plan.ActionType = subsystemPlanActionType;
            return plan;
        }
    }
}
