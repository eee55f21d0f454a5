/*
 * Public fields with no constructor, so every value starts at zero or its type's default.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class SiteStatusMemory
    {
        public ControllerType ControllerType;
        public ushort NominalCycleLength;
        public ushort RequiredCycleLength;
        public Phase phaseDwell;
        public int RequestedActionList;
        public int SubsystemPlan;
    }
}
