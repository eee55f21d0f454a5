/*
 * Controller operating modes, numbered 0 to 7 in declaration order, from Isolated through
 * Maintenance.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Controller mode
    /// </summary>
    public enum ControllerMode
    {
        Isolated, Flexilink, Masterlink, HurryCall, PoliceOff, PoliceManual, PoliceRed, Maintenance
    }
}
