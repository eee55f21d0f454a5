/*
 * Licence validation results; Undefined is -1, below every numbered code, which start from 0.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum ValidationStatus
    {
        Undefined = -1,
        Success = 0,
        UsernameLicenceSintaxError = 1,
        InvalidLicence = 2,
        AlreadyConnected = 3,
        UnregisteredOrDisabledUsername = 5,
        NoSpareConnectionsAvailable = 6
    }
}
