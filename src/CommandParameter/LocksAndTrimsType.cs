/*
 * Names the lock and trim command parameters in four groups: cycle length, subsystem plan, link
 * plan and marriage/divorce. Each group has a lock-duration member and a permanent-lock member,
 * and only the subsystem plan and link plan groups have a remove-lock member.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.CommandParameter
{
    /// <summary>
    ///  Locks and trim type
    /// </summary>
    public enum LocksAndTrimsType
    {
        CYCLE_LENGTH, CYCLE_LENGTH_PLAN, CYCLE_LENGTH_LOCK_DURATION, PERMANENT_CYCLE_LENGTH_LOCK,
        SUBSYSTEM_PLAN, SUBSYSTEM_PLAN_LOCK_DURATION, PERMANENT_SUBSYSTEM_PLAN_LOCK, REMOVE_SUBSYSTEM_PLAN_LOCK,
        LINK_PLAN, LINK_PLAN_OFFSET_SELECTION, LINK_PLAN_LOCK_DURATION, PERMANENT_LINK_PLAN_LOCK, REMOVE_LINK_PLAN_LOCK,
        MARRIAGE_DIVORCE_SELECTION, MARRIAGE_DIVORCE_LOCK_DURATION, PERMANENT_MARRIAGE_DIVORCE_LOCK, ACTIVE
    }
}
