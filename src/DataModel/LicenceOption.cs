/*
 * Licence feature bits, each a separate power of two, so they combine into one mask.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum LicenceOption
    {
        FixedTimeSupport = 1,
        AdaptiveSupport = 2,
        CmsSupport = 4,
        DidoSupport = 8,
        AnttsSupport = 0x10
    }
}
