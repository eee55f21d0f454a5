/*
 * Controller hardware types numbered from DELTA at 1; M2070 is 27, no member takes 28, and ATSC4
 * is 29.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Controller type
    /// </summary>
    public enum ControllerType
    {
        DELTA = 1, PC200, PSF3, PSF4, PTF, VC6, DELTA3, DELTA2_5, PTF3, PSFM, PSFV, PSC2000, DELTA4, DELTA5,
        PSL, PCTRAFF, M170, QTC, EXCEL, SCATMO, LCS, DELTA5P, SOTU, ECLIPSE, SID, M52, M2070, ATSC4 = 29
    }
}
