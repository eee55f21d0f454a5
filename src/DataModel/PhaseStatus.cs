/*
 * Phase status bits within a 16-bit word; each member is a single bit, so a status value is tested
 * with a bitwise AND, for example status & 0x0100 for PhaseTimeCalculated.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum PhaseStatus
    {
        NoDemands = 0b_0000_0000_0000_0001,
        PhaseHasGappedOff = 0b_0000_0000_0000_0100,
        CallPhaseMessageHasBeenAcknowledgedByController = 0b_0000_0000_0000_1000,
        DwellHold = 0b_0000_0000_0001_0000,
        DwellSend = 0b_0000_0000_0010_0000,
        CallPhaseMessageDueToBeSent = 0b_0000_0000_0100_0000,
        VariableInitialGreenRecall = 0b_0000_0000_1000_0000,
        PhaseTimeCalculated = 0b_0000_0001_0000_0000,
        StretchPhase = 0b_0000_0010_0000_0000,
        W2WalkTerminationSent = 0b_0000_0100_0000_0000,
        W1WalkTerminationSent = 0b_0000_1000_0000_0000,
        SlaveSite = 0b_0001_0000_0000_0000,
        InFalseGreen = 0b_0010_0000_0000_0000,
        InExtensionGreen = 0b_0100_0000_0000_0000,
        /// <summary>
        /// GapDone is the top bit of the 16-bit word, value 32768, so every member fits an unsigned
        /// short even though the enum is int-based.
        /// </summary>
        GapDone = 0b_1000_0000_0000_0000
    }
}
