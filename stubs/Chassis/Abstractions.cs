// Stand-in for the in-house chassis: basic abstractions (clock, uid generator, validation error).
using System;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public static class Clock
    {
        public static DateTime Now => DateTime.Now;
    }

    public static class UidGenerator
    {
        public static string New => Guid.NewGuid().ToString();
    }

    public class ValidationException : Exception
    {
        public ValidationException(string message)
            : base(message)
        {
        }
    }
}
