/*
 * Adds a GetDescription extension to AlarmType that returns the DescriptionAttribute text of the
 * enum member matching the given value.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System;
    using System.ComponentModel;
    using System.Linq;

    public static class AlarmTypeExtentions
    {
        public static string GetDescription(this AlarmType alarm)
        {
            Type type = alarm.GetType();

            // Scans every declared value, so a value that matches no declared member, such as an
            // integer cast to AlarmType, falls through.
            foreach (AlarmType val in Enum.GetValues(type))
            {
                if (val == alarm)
                {
                    var attribute = type.GetMember(type.GetEnumName(val))[0].GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
                    if (attribute != null)
                    {
                        return attribute.Description;
                    }
                }
            }

            // Reached when there is no matching member or the matching member has no
            // DescriptionAttribute.
            return string.Empty;
        }
    }
}
