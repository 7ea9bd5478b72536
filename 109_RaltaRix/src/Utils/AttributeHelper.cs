/*
 * Finds the first attribute of a requested type, either on an object or on an enum member, and
 * returns null when there is none. GetAttribute reads attributes through TypeDescriptor.
 * GetEnumAttribute reflects on the enum field named by the value. Both then pick the match with
 * FindFirst.
 */
using System;
using System.ComponentModel;
using RaltaRix.Utils.Extensions;
using System.Reflection;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Helper class for getting attribute values/etc.
    /// </summary>
    public static class AttributeHelper
    {
        /// <summary>
        /// Generic attribute getter... Given some object, and the attribute you are interested in,
        /// get the value from the attribute.
        /// You will have to know how to read the attribute value, just so you know what to do with it!
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T GetAttribute<T>(object value) where T : Attribute
        {
            if (value != null)
            {
                // Passing false lets a custom type descriptor on the object supply its attributes.
                var attribs = TypeDescriptor.GetAttributes(value, false);
                if (attribs != null)
                {
                    var attrib = attribs.FindFirst<T>();
                    if (attrib != null)
                        return attrib;
                }
            }
            return null;
        }

        /// <summary>
        /// Helper method to get an attribute from an enum value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T GetEnumAttribute<T>(Enum value) where T : Attribute
        {
            // A null value throws here, whereas GetAttribute returns null for null input.
            var enumType = value.GetType();
            // ToString gives the member name, e.g. Color.Red yields "Red". A combined flags value
            // or an undefined number yields a name with no matching member, so the array is empty
            // and null is returned.
            var memberInfo = enumType.GetMember(value.ToString());

            if (memberInfo != null && memberInfo.Length > 0)
            {
                // Passing typeof(T) already filters the results by type, and false ignores
                // inherited attributes.
                var attribs = memberInfo[0].GetCustomAttributes(typeof(T), false);
                if (attribs != null)
                {
                    var attrib = attribs.FindFirst<T>();
                    if (attrib != null)
                        return attrib;
                }
            }

            return null;
        }
    }
}
