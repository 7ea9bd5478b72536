/*
 * Maps members of one enum type to display descriptions and back. The constructor reflects over
 * the type's public static fields and registers only members that carry a DescriptionAttribute,
 * keyed by the boxed enum value. AddEnumerationDescription can add further entries later, and
 * every lookup reads that one dictionary. Value-to-text is an exact key lookup; text-to-value is a
 * linear, case-insensitive scan of the descriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Utility class used to provide a word description
    /// for an enumerated value that is not necessarily 
    /// the same as the enumerated value's name.
    /// </summary>
    public class EnumDecorator
    {
        /// <summary>
        /// Internal structure used to describe an entry
        /// in the list of enumerations supported.
        /// </summary>
        internal class EnumDescriptor
        {
           #pragma warning disable 1591
           public readonly Enum Value;
           /// <summary>
           /// ValueText holds the member name from ToString, while Description holds the display
           /// text; both are fixed at construction.
           /// </summary>
           public readonly string ValueText;
           public readonly string Description;
           #pragma warning restore

           #region Constructors
           /// <summary>
           /// constructor.
           /// </summary>
           /// <param name="value">The enum.</param>
           /// <param name="valueText">The value.</param>
           /// <param name="description">The description.</param>
           public EnumDescriptor(Enum value, string valueText, string description)
           {
               Value = value;
               ValueText = valueText;
               Description = description;
           }
           #endregion
        }

        private Type mEnumType;
        /// <summary>
        /// Keys are boxed enum values, whose equality compares both the enum type and the numeric
        /// value, so a value of another enum type with the same number never matches.
        /// </summary>
        private Dictionary<Enum, EnumDescriptor> mEnumDictionary = new Dictionary<Enum, EnumDescriptor>(20);

        #region Constructors/Destructors
        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="enumType">The enum to register.</param>
        public EnumDecorator(Type enumType)
        {
            mEnumType = enumType;

            // mark the dictionary as being out-of-date
            mEnumDictionary.Clear();

            // create a new dictionary based on the 
            // members found in the enumerated type.
            // NOTE: assumes the set of enumerations
            // are well formed.
            foreach (FieldInfo fi in mEnumType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetField))
            {
                // An enum's public static fields are its members, and GetValue(null) returns the
                // boxed member value.
                object objValue = fi.GetValue(null);

                // Members without a DescriptionAttribute are skipped, so GetEnumDescription
                // returns an empty string for them unless they are added later.
                if (VerifyEnumDescriptionAttribute(objValue))
                {
                    string strDescription = GetEnumDescriptionAttribute((Enum)objValue);
                    EnumDescriptor descriptor = new EnumDescriptor((Enum)objValue, objValue.ToString(), strDescription);
                    // If two described members share one underlying value, both produce the same
                    // key, and the second Add throws ArgumentException out of the constructor.
                    mEnumDictionary.Add((Enum)objValue, descriptor);
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a reference to the type of enumeration that this
        /// instance of the EnumDecorator is based on.
        /// </summary>
        public Type EnumType
        {
            get
            {
                return mEnumType;
            }
        }

        /// <summary>
        /// Gets a ICollection reference representing the
        /// mapping between enum values and descriptions
        /// attached to the EnumDecorator instance.
        /// </summary>
        public ICollection EnumMapping
        {
            get
            {
                // This is the live dictionary, so its items are KeyValuePair<Enum, EnumDescriptor>
                // and later additions show through it.
                return mEnumDictionary;
            }
        }
        #endregion

        #region Operations
        /// <summary>
        /// Attaches a description to an enum value in
        /// the EnumDecorator instance.
        /// </summary>
        /// <param name="name">The name of the value</param>
        /// <param name="description">the description to attach to the value</param>
        public void AddEnumerationDescription(Enum name, string description)
        {
            EnumDescriptor descriptor = new EnumDescriptor(name, name.ToString(), description);

            // A duplicate value throws instead of overwriting, and that includes members already
            // registered by the constructor from their attribute.
            if (!mEnumDictionary.ContainsKey(name))
            {
                mEnumDictionary.Add(name, descriptor);
            }
            else
            {
                throw new ArgumentException(string.Format("Enumeration description already assigned for key {0}", name));
            }
        }

        /// <summary>
        /// Attaches a description to an enum value in
        /// the EnumDecorator instance.
        /// </summary>
        /// <param name="name">the enum value</param>
        public void AddEnumerationDescription(Enum name)
        {
            // Without an explicit description, the member name from ToString serves as the
            // description text.
            EnumDescriptor descriptor = new EnumDescriptor(name, name.ToString(), name.ToString());

            if (!mEnumDictionary.ContainsKey(name))
            {
                mEnumDictionary.Add(name, descriptor);
            }
            else
            {
                throw new ArgumentException(string.Format("Enumeration description already assigned for key {0}", name));
            }
        }
        /// <summary>
        /// Gets a textual description associated with
        /// the specified enumerated value.
        /// </summary>
        /// <param name="enumValue">The enum value to search for.</param>
        /// <returns>The string describing the enumerated
        /// value, or an empty string (String.Empty) if the
        /// item is not found in the collection.
        /// </returns>
        public string GetEnumDescription(Enum enumValue)
        {
            string description = string.Empty;

            // Any value that is not registered yields string.Empty; a null enumValue makes
            // ContainsKey throw ArgumentNullException.
            if (mEnumDictionary.ContainsKey(enumValue))
            {
                description = mEnumDictionary[enumValue].Description;
            }

            return description;
        }

        /// <summary>
        /// Returns the enumeration value based on the supplied description.
        /// </summary>
        /// <param name="enumDescription">Description.</param>
        /// <returns>null if not found.</returns>
        public object GetEnumValue(string enumDescription)
        {
            object value = null;

            foreach (Enum key in mEnumDictionary.Keys)
            {
                // The scan follows the dictionary's enumeration order, and the first matching
                // description wins if several are equal. The invariant-culture comparison ignores
                // case, so "very high" matches "Very High".
                if (string.Compare(mEnumDictionary[key].Description, enumDescription, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    value = key;
                    break;
                }
            }

            // The boxed enum comes back as object, or null when nothing matched, so callers must
            // cast.
            return value;
        }

        /// <summary>
        /// Gets an array of strings representing the descriptions
        /// attached to an enumerated type's members.
        /// </summary>
        /// <returns>Descriptions.</returns>
        public string[] GetEnumDescriptions()
        {
            string[] descriptions = new string[mEnumDictionary.Count];
            int i = 0;

            // Descriptions come out in the dictionary's enumeration order, which is neither sorted
            // nor guaranteed to match declaration order.
            foreach (Enum key in mEnumDictionary.Keys)
            {
                descriptions[i] = mEnumDictionary[key].Description;
                ++i;
            }

            return descriptions;
        }

        /// <summary>
        /// Retrieves the description attribute from the specified value.
        /// </summary>
        /// <param name="value">The enumeration that has a description attribute added.</param>
        /// <returns>unless an exception occurs, returns the text of the attribute, or the value of the enum member</returns>
        private static string GetEnumDescriptionAttribute(Enum value)
        {
            string retValue;

            try
            {
                // The field is found by the name ToString gives. For a value that names no single
                // member, such as combined flags or an undefined number, GetField returns null,
                // and the next line's NullReferenceException is caught below.
                var fieldInfo = value.GetType().GetField(value.ToString());
                // Only attributes declared directly on the field count, and the first one found
                // supplies the text.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes.Length != 0)
                {
                    retValue = attributes[0].Description;
                }
                else
                {
                    retValue = value.ToString();
                }
            }
            catch (NullReferenceException)
            {
                // A value with no matching field gets an empty description.
                retValue = string.Empty;
            }

            return retValue;
        }

        /// <summary>
        /// Checks for a description attribute tagged to the enum member
        /// </summary>
        /// <param name="value">The enum value to check</param>
        /// <returns>Whether the member has a Description or not</returns>
        private static bool VerifyEnumDescriptionAttribute(object value)
        {
            bool retValue;

            try
            {
                // This uses the same name-based lookup, so a value without a single matching field
                // reaches the catch and reports false.
                var fieldInfo = value.GetType().GetField(value.ToString());
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes.Length != 0)
                {
                    retValue = true;
                }
                else
                {
                    retValue = false;
                }
            }
            catch (NullReferenceException)
            {
                retValue = false;
            }

            return retValue;
        }
        #endregion
    }
}
