namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.CommandParameter;

    /// <summary>
    /// Holds the details of Cycle Length.
    /// </summary>
    public class CycleLength : ILocksAndTrims
    {
        /// <summary>
        /// Minimum cycle length.
        /// </summary>
        public const int MinCycleLength = 20;

        /// <summary>
        /// Maximum cycle length.
        /// </summary>
        public const int MaxCycleLength = 240;

        /// <summary>
        /// Minimum cycle plan number.
        /// </summary>
        public const int MinCyclePlanNumber = 1;

        /// <summary>
        /// Maximum cycle plan number.
        /// </summary>
        public const int MaxCyclePlanNumber = 36;

        /// <summary>
        /// Lists the lock and trim types that SetValue accepts; a new array is built on every read,
        /// so changing it affects nothing.
        /// </summary>
        public static LocksAndTrimsType[] ValidTypes => new[] { LocksAndTrimsType.CYCLE_LENGTH, LocksAndTrimsType.CYCLE_LENGTH_PLAN, LocksAndTrimsType.CYCLE_LENGTH_LOCK_DURATION, LocksAndTrimsType.PERMANENT_CYCLE_LENGTH_LOCK };

        /// <summary>
        /// Meant to be in MinCyclePlanNumber..MaxCyclePlanNumber (1..36); the setter does not
        /// enforce the range.
        /// </summary>
        public int CycleLengthPlan { get; set; }

        /// <summary>
        /// Gets or sets cycle length.
        /// </summary>
        public int CycleLengthInSeconds { get; set; }

        /// <summary>
        /// Gets or sets duration of cycle length lock.
        /// </summary>
        public int CycleLengthLockDuration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether indicates whether the cycle length changes permanently.
        /// </summary>
        public bool PermanentCycleLengthLock { get; set; }

        /// <summary>
        /// Returns false for a type this class does not handle, so the caller can try another
        /// target; direct casts throw if the value is not boxed as int or bool.
        /// </summary>
        public bool SetValue(LocksAndTrimsType type, object value)
        {
            switch(type)
            {
                case LocksAndTrimsType.CYCLE_LENGTH:
                    CycleLengthInSeconds = (int)value;
                    break;
                case LocksAndTrimsType.CYCLE_LENGTH_PLAN:
                    CycleLengthPlan = (int)value;
                    break;
                case LocksAndTrimsType.CYCLE_LENGTH_LOCK_DURATION:
                {
                    // Unlike the other cases, the duration is parsed from text, so "30" and 30
                    // both give 30 and an unparsable value gives 0 instead of throwing.
                    CycleLengthLockDuration = int.TryParse(value.ToString(), out int result) ? result : 0;
                    break;
                }
                case LocksAndTrimsType.PERMANENT_CYCLE_LENGTH_LOCK:
                    PermanentCycleLengthLock = (bool)value;
                    break;
                default:
                    return false;
            }

            return true;
        }
    }
}
