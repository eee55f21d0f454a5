/*
 * Links a tag identifier to a site, with an optional byte array of extra tag data.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class SiteTag
    {
        public ushort SiteId { get; set; }
        public uint TagId { get; set; }
        public byte[] ExtendingTagData { get; set; }
    }
}
