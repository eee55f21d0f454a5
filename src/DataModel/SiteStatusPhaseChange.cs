/*
 * Reports a phase change at one site, together with the lamp status that goes with it.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public class SiteStatusPhaseChange
    {
        public ushort SiteId { get; set; }

        public PhaseData PhaseData { get; set; }

        public LampStatus LampStatus { get; set; }
    }
}
