/*
 * Three independent lock flags for a site: split, offset and subsystem.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class SiteLocks
    {
        public bool Split { get; set; }

        public bool Offset { get; set; }

        public bool Subsystem { get; set; }
    }
}
