/*
 * Link plan actions: 0 removes a lock, 1 activates a plan, 65535 sets one.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum LinkPlanActionType
    {
        RemoveLinkPlanLock = 0,
        ActiveLinkPlan = 1,
        SetLinkPlan = 65535
    }
}
