namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    /// <summary>
    /// Field geometry constants for NSW SCATSTM FAR for DCOM Gateway and Field Unit. 
    /// </summary>
    public static class ScatsConstants
    {
        // Message header constants
        public const int MessageHeaderLength = 3;
        /// <summary>
        /// Upper bound on the data that follows the three-byte header, so a whole message is at
        /// most 1398 bytes.
        /// </summary>
        public const int MaxMessageDataLength = 1395;

        // Valid inclusive numeric ranges
        public const ushort MaxSequenceNumber = 255;
        /// <summary>
        /// These maxima are inclusive, so a value equal to the limit is valid and only a larger one
        /// is out of range.
        /// </summary>
        public const ushort MaxUserId = 200;
        public const ushort MaxWorkstationId = 100;
        public const ushort MaxRouteNumber = 32699;
        public const ushort MaxSiteId = 64999;
        /// <summary>
        /// This is a length in characters, not an identifier, unlike the other limits.
        /// </summary>
        public const ushort MaxRegionNameLength = 6;
        public const ushort MaxSubsystemNumber = 250;
    }
}
