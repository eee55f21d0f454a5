/*
 * User log-on result: 0 for success, 254 for a password error.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum UserLogOnresponseStatus
    {
        SuccessfulLogon = 0,
        PasswordError = 254
    }
}
