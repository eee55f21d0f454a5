namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Details of the signal group.
    /// </summary>
    public class SignalGroupDetails
    {
        /// <summary>
        /// Gets or sets signal group number.
        /// </summary>
        public int SignalGroupNumber { get; set; }

        /// <summary>
        /// Gets or sets type of the direction.
        /// </summary>
        public SignalGroupDirectionType Type { get; set; }

        /// <summary>
        /// Gets or sets details of signal group direction.
        /// </summary>
        public SignalGroupBox DisplayInBox { get; set; }

        /// <summary>
        /// Gets or sets arm number according to the signal group direction.
        /// </summary>
        public int EntryArmNumber { get; set; }

        /// <summary>
        /// Gets or sets arm number according to the signal group direction.
        /// </summary>
        public int ExitArmNumber { get; set; }
    }
}
