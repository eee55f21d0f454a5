/*
 * Converts a message's parameters into pairs of an enum key and a value. Each parameter name is
 * uppercased and parsed into TEnum.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools
{
    using System;
    using System.Linq;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Libs.DataModels;

    public static class ParametersParser
    {
        public static Tuple<TEnum, object>[] Parse<TEnum>(IMessageParameters<Parameter> message) where TEnum : struct
        {
            return message.ToTuples(x =>
            {
                // Uppercasing first means "subsystem_plan" matches SUBSYSTEM_PLAN. A null name
                // stays null and fails to parse.
                if (Enum.TryParse(x?.ToUpper(), out TEnum parsedValue))
                {
                    return parsedValue;
                }

                // An unsupported name is logged and mapped to default(TEnum), the enum's zero
                // value. Callers cannot tell it apart from a real member with that value.
                Logger.Warn($"LocksAndTrimsType Command Parameter \"{x}\" not supported");
                return default(TEnum);
            }).ToArray();
        }
    }
}
