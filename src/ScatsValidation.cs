/*
 * Field validators for SCATS messages. Each returns null when the value is acceptable and an error
 * message otherwise, so callers chain them with ?? or test with String.IsNullOrEmpty and return
 * the first failure. The validators in the region apply limits from ScatsConstants on top of the
 * generic range, presence and length checks.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    using System.Collections;
    using System.Text;

    public static class ScatsValidation
    {
        /// <summary>
        /// Both bounds are inclusive. The field name is followed directly by the quoted value, so
        /// RangeValuesValidation(0, 1, 10, "user Id") returns: user Id"0" not valid (1-10).
        /// </summary>
        public static string RangeValuesValidation(uint value, uint minValue, uint maxValue, string fieldName)
        {
            if (value >= minValue && value <= maxValue)
            {
                return null;
            }

            return fieldName + "\"" + value + "\" not valid (" + minValue + "-" + maxValue + ")";
        }

        public static string RangeValuesValidation(int value, int minValue, int maxValue, string fieldName)
        {
            if (value >= minValue && value <= maxValue)
            {
                return null;
            }

            return fieldName + "\"" + value + "\" not valid (" + minValue + "-" + maxValue + ")";
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the value passes when it lies in the range or
        /// equals specificValue exactly.
        /// </summary>
        public static string RangeAndSpecificValueValidation(int value, int minRangeValue, int maxRangeValue, int specificValue, string fieldName)
        {
            return value >= minRangeValue && value <= maxRangeValue || specificValue == value
                ? null
                : (fieldName + "\"" + value + "\" not valid (" + minRangeValue + "-" + maxRangeValue + " or " + specificValue + ")");
        }

        public static string NotNullOrEmptyValidation(string value, string fieldName)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return null;
            }

            return fieldName + " not set";
        }

        public static string NotNullOrEmptyValidation(ICollection value, string fieldName)
        {
            // A null collection makes ?. give null, and null > 0 is false, so null and empty both
            // fail.
            return value?.Count > 0
                ? null
                : fieldName + " not set";
        }

        public static string NotNullValidation(object value, string fieldName)
        {
            return value != null
                ? null
                : fieldName + " not set";
        }

        public static string MaxLengthValidation(string value, int length, string fieldName)
        {
            // A null string counts as within the limit; presence is checked separately.
            if (value == null || value.Length <= length)
            {
                return null;
            }

            return fieldName + " value too long (max " + length + " ascii characters)";
        }

        #region Validators

        public static string SequenceNumberValidation(ushort sequenceNumber)
        {
            return RangeValuesValidation(sequenceNumber, 0, ScatsConstants.MaxSequenceNumber, "sequence Number");
        }

        public static string UserIdValidation(ushort userId)
        {
            return RangeValuesValidation(userId, 1, ScatsConstants.MaxUserId, "user Id");
        }

        public static string WorkstationIdValidation(ushort workstationId)
        {
            return RangeValuesValidation(workstationId, 0, ScatsConstants.MaxWorkstationId, "workstation id");
        }

        /// <summary>
        /// checkNotZeroValue raises the lower bound from 0 to 1, turning zero into an error.
        /// </summary>
        public static string SiteIdValidation(int siteId, bool checkNotZeroValue)
        {
            return RangeValuesValidation(siteId, checkNotZeroValue ? 1 : 0, ScatsConstants.MaxSiteId, "site id");
        }

        public static string RegionNameValidation(string regionName, bool checkNotNullOrEmpty)
        {
            if (checkNotNullOrEmpty)
            {
                var error = NotNullOrEmptyValidation(regionName, "region name");
                if (error != null)
                {
                    return error;
                }
            }

            // Length is first measured as ASCII bytes; an over-long name gets the fixed message,
            // otherwise the character-length check decides, giving null when the name fits.
            return Encoding.ASCII.GetBytes(regionName).Length <= ScatsConstants.MaxRegionNameLength
                ? MaxLengthValidation(regionName, ScatsConstants.MaxRegionNameLength, "region name")
                : "region name is too long (max 6 ascii characters)";
        }

        public static string SubsystemNumberValidation(ushort subsystemNumber, bool checkNotZeroValue)
        {
            return RangeValuesValidation(subsystemNumber, checkNotZeroValue ? 1 : 0, ScatsConstants.MaxSubsystemNumber, "subsystem number");
        }
        #endregion Validators
    }
}
