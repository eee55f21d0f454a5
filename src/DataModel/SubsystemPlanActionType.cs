namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// SetSubsystemPlan is 65535, so the action field must be 16-bit unsigned.
    /// </summary>
    public enum SubsystemPlanActionType
    {
        RemoveSubsystemPlanLock = 0,
        ActiveSubsystemPlan = 1,
        SetSubsystemPlan = 65535
    }
}
