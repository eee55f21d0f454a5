namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System;

    using Braroro.Elvovia.TC.Libs.Abstractions;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.CommandParameter;

    /// <summary>
    /// Details of Marriage & Divorce.
    /// </summary>
    public class MarriageDivorce : ILocksAndTrims
    {
        /// <summary>
        /// Lists the lock and trim types that SetValue accepts; a new array is built on every read.
        /// </summary>
        public static LocksAndTrimsType[] ValidTypes => new[] { LocksAndTrimsType.MARRIAGE_DIVORCE_SELECTION, LocksAndTrimsType.MARRIAGE_DIVORCE_LOCK_DURATION, LocksAndTrimsType.PERMANENT_MARRIAGE_DIVORCE_LOCK };

        /// <summary>
        /// Gets or sets Marriage divorce selection method.
        /// </summary>
        public MarriageDivorceSelectionType? MarriageDivorceSelection { get; set; }

        /// <summary>
        /// Gets or sets duration of the marriage divorce lock.
        /// </summary>
        public int MarriageDivorceLockDuration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether indicates whether the marriage divorce status overrides the operator lock or Location control.
        /// </summary>
        public bool PermanentMarriageDivorceLock { get; set; }

        /// <summary>
        /// Returns false for types this class does not handle; a selection that does not parse
        /// throws ValidationException.
        /// </summary>
        public bool SetValue(LocksAndTrimsType type, object value)
        {
            switch (type)
            {
                case LocksAndTrimsType.MARRIAGE_DIVORCE_SELECTION:
                    // Trimmed and upper-cased before parsing; a null value or unknown text is
                    // rejected.
                    if (value != null && Enum.TryParse(value.ToString().Trim().ToUpper(), out MarriageDivorceSelectionType selection))
                    {
                        MarriageDivorceSelection = selection;
                    }
                    else
                    {
                        throw new ValidationException($"Locks And Trims Command Parameter {type.ToString()}=\"{value}\" not supported");
                    }
                    break;
                case LocksAndTrimsType.MARRIAGE_DIVORCE_LOCK_DURATION:
                    MarriageDivorceLockDuration = (int)value;
                    break;
                case LocksAndTrimsType.PERMANENT_MARRIAGE_DIVORCE_LOCK:
                    PermanentMarriageDivorceLock = (bool)value;
                    break;
                default:
                    return false;
            }

            return true;
        }
    }
}
