// Stand-in for the in-house chassis: ICrypter. The stand-in does no decryption, it returns its input:
// the settings hold the plain password.
namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    public interface ICrypter
    {
        string Decrypt(string value);
    }

    internal sealed class PlainCrypter : ICrypter
    {
        public string Decrypt(string value)
        {
            return value;
        }
    }
}
