/*
 * Converts between an enum type and its int values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALRIZA.Common
{
    public static class EnumHelperT<T> where T : struct, Enum
    {
        /// <summary>
        /// The int values of the enum.
        /// </summary>
        public static List<int> Values
        {
            get
            {
                // Cast<int> throws if the enum's underlying type is not int.
                return Enum.GetValues(typeof(T)).Cast<int>().ToList();
            }
        }

        public static T GetEnum(int value)
        {
            // Accepts any int, including values with no named member.
            return (T)Enum.ToObject(typeof(T), value);
        }
    }
}
