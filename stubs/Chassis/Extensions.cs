// Stand-in for the in-house chassis: the small extension methods the service uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class ChassisExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static T NotNull<T>(this T value, Func<string> message) where T : class
        {
            if (value == null)
            {
                throw new InvalidOperationException(message());
            }

            return value;
        }

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source) where T : class
        {
            return source.Where(x => x != null);
        }

        public static void ForEachItem<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static void AddOrUpdate<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                if (!target.Contains(item))
                {
                    target.Add(item);
                }
            }
        }

        // Floors to the start of the period (periodSeconds long), keeping the DateTimeKind.
        public static DateTime RoundToPeriod(this DateTime value, int periodSeconds)
        {
            if (periodSeconds <= 0)
            {
                return value;
            }

            var period = TimeSpan.TicksPerSecond * periodSeconds;
            return new DateTime(value.Ticks - (value.Ticks % period), value.Kind);
        }
    }
}
