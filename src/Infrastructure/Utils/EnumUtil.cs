/*
 * Returns every declared value of enum T as a typed sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Code.Infrastructure.Utils
{
    public static class EnumUtil
    {
        public static IEnumerable<T> GetValues<T>() => Enum.GetValues(typeof(T)).Cast<T>();
    }
}
