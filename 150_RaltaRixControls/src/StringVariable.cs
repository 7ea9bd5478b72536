/*
 * Holds one mutable string, exposed through Value. Most operations replace the stored string with
 * their result and also return it, so successive calls build on each other: Trim followed by
 * ToUpper leaves the trimmed, upper-cased text stored. The search and test methods (IndexOf,
 * StartsWith, IsRegexMatch, Split and similar) only read the value. The value starts empty; after
 * Value is set to null, Length reports 0, but most other methods throw. Append is the only method
 * that takes a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Text.RegularExpressions;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using System.Threading;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Summary description for StringVariable.
	/// </summary>
    [ToolboxBitmap(typeof(StringVariable), "StringVariable.ico")]
    [ToolboxItem(false)]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [DesignName("Variable")]
    [DefaultConnectableMember("Value", MemberTypes.Property), StartingMember("Value", MemberTypes.Property)]
    [Scope(ConnectableScope.Local)]
    [ConnectionBlockColor(ConnectionBlockColor.Blue)]
    [Browsable(false)]
    [DesignerCategory("Code")]
    public class StringVariable : System.ComponentModel.Component
	{
        /// <summary>
        /// Starts empty rather than null, so every method works before Value is first assigned.
        /// </summary>
        private string mValue = string.Empty;
        Mutex mMutex = new Mutex();

        #region Variable members
        [MemberVisibility(MemberVisibilityLevel.Common)]
        [Description("String value.")]
        [RefreshProperties(RefreshProperties.All)]
        [Encryption(EncryptionMethod.Simple)]//intelligent encryption
        public String Value
        {
            get
            {
                return mValue;
            }
            set
            {
                // Accepts null without checking.
                mValue = value;
            }
        }

        /// <summary>
        /// The type of data in the variable.
        /// </summary>
        [Description("Variable value type.")]
        public Type VariableType
        {
            get
            {
                // Always String, whatever the current value is.
                return typeof(String);
            }
        }
        /// <summary>
        /// Flag indicating whether or not to encrypt the value on serialization (to disk).
        /// </summary>
        bool mEncrypt = false;
        /// <summary>
        /// Defaults to false, matching DefaultValue, so the value is not encrypted unless this is
        /// turned on.
        /// </summary>
        [Description("Indicates if the variable value should be encrypted when saved to disk."), MemberVisibility(MemberVisibilityLevel.Advanced), Browsable(true), DefaultValue(false)]
        public bool Encrypt
        {
            set { mEncrypt = value; }
            get { return mEncrypt; }
        }

        [Browsable(false), Category("Behavior"), Description("String value length."), MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int Length
        {
            get
            {
                // A null value reports a length of 0 instead of throwing.
                if (mValue != null)
                    return mValue.Length;
                return 0;
            }
        }

        protected bool ShouldEncryptValue()
        {
            // Simply reports the Encrypt flag.
            return Encrypt;
        }
        #endregion Variable members

        #region String functions
        [MemberVisibility(MemberVisibilityLevel.Common)]
        public String Append(String stringAdd)
        {
            // Locking on the instance keeps concurrent Append calls from losing text; the return
            // reads mValue after the lock is released, so it may already include another thread's
            // append. A null stringAdd leaves the value unchanged.
            lock (this)
            {
                mValue += stringAdd;
            }
            return mValue;
        }

        [MemberVisibility(MemberVisibilityLevel.Common)]
        public bool Contains(String val)
        {
            // Unlike StringUtils.Contains, there is no check for an empty or null stored value; an
            // empty val is found at 0, so the result is true.
            if (mValue.IndexOf(val) > -1)
            {
                return true;
            }
            return false;
        }

        [MemberVisibility(MemberVisibilityLevel.Common)]
        public String Substring(Int32 startIndex)
        {
            // The result replaces the stored value: with "hello", Substring(1) stores and returns
            // "ello".
            mValue = mValue.Substring(startIndex);
            return mValue;
        }

        [MemberVisibility(MemberVisibilityLevel.Common)]
        public String Substring(Int32 startIndex, Int32 length)
        {
            // There is no clamping, so a range past the end throws; because the assignment comes
            // after the call, the stored value is then unchanged.
            mValue = mValue.Substring(startIndex, length);
            return mValue;
        }

        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Replace(String oldValue, String newValue)
        {
            // Replaces every occurrence and stores the result.
            mValue = mValue.Replace(oldValue, newValue);
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int IndexOf(String match, int startIndex, int count)
        {
            // Read-only: the index is computed on the stored value, which is not modified.
            return mValue.IndexOf(match, startIndex, count);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int IndexOf(String match, int startIndex)
        {
            return mValue.IndexOf(match, startIndex);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int IndexOf(String match)
        {
            return mValue.IndexOf(match);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int LastIndexOf(String match, int startIndex, int count)
        {
            return mValue.LastIndexOf(match, startIndex, count);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int LastIndexOf(String match, int startIndex)
        {
            return mValue.LastIndexOf(match, startIndex);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int LastIndexOf(String match)
        {
            return mValue.LastIndexOf(match);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public bool StartsWith(String match)
        {
            return mValue.StartsWith(match);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public bool EndsWith(String match)
        {
            return mValue.EndsWith(match);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Insert(int startIndex, String stringValue)
        {
            // Stores the value with stringValue inserted at startIndex; startIndex equal to the
            // length appends.
            mValue = mValue.Insert(startIndex, stringValue);
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Remove(int startIndex)
        {
            // Keeps only the first startIndex characters, so "hello" with Remove(2) becomes "he".
            mValue = mValue.Remove(startIndex, mValue.Length - startIndex);
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Remove(int startIndex, int count)
        {
            mValue = mValue.Remove(startIndex, count);
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Trim()
        {
            mValue = mValue.Trim();
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String ToUpper()
        {
            mValue = mValue.ToUpper();
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String ToLower()
        {
            mValue = mValue.ToLower();
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String PadRight(int totalWidth)
        {
            // A width at or below the current length leaves the value unchanged.
            mValue = mValue.PadRight(totalWidth);
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String PadLeft(int totalWidth)
        {
            mValue = mValue.PadLeft(totalWidth);
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public bool IsRegexMatch(String expression)
        {
            // Create a new Regex object.
            Regex r = new Regex(expression);
            // Check for a match.
            return r.IsMatch(mValue);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String RegexReplace(String expression, String newValue)
        {
            // Create a new Regex object.
            Regex r = new Regex(expression);
            // Check for a match and, if found, do the replace.
            mValue = r.Replace(mValue, newValue);
            // The replaced text becomes the new stored value.
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String RegexReplace(String expression, String newValue, int count, int startat)
        {
            // Create a new Regex object.
            Regex r = new Regex(expression);
            // Check for a match and, if found, do the replace.
            mValue = r.Replace(mValue, newValue, count, startat);
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String RegexReplace(String expression, String newValue, int count)
        {
            // Create a new Regex object.
            Regex r = new Regex(expression);
            // Check for a match and, if found, do the replace.
            mValue = r.Replace(mValue, newValue, count);
            return mValue;
        }
        #endregion

        #region Split and Join
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String[] Split(String delim)
        {
            // Each character of delim is a separate separator; a null or empty delim falls back to
            // a single space, and the stored value is not modified.
            if (String.IsNullOrEmpty(delim))
                delim = " ";
            char[] delimArr = delim.ToCharArray();
            return mValue.Split(delimArr);
        }

        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String[] Split(String delim, int count)
        {
            if (String.IsNullOrEmpty(delim))
                delim = " ";
            Char[] delimArr = delim.ToCharArray();
            return mValue.Split(delimArr, count);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Join(String sep, IList stringList)
        {
            // The stored value is overwritten by the joined list; the previous content is not part
            // of the result.
            String[] str = new String[stringList.Count];
            stringList.CopyTo(str, 0);
            mValue = String.Join(sep, str);
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Join(String sep, String[] val)
        {
            mValue = String.Join(sep, val);
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Join(String sep, IList stringList, int first, int count)
        {
            String[] str = new String[stringList.Count];
            stringList.CopyTo(str, 0);
            // Only count elements starting at first are joined, and they become the whole new
            // value.
            mValue = String.Join(sep, str, first, count);
            return mValue;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Join(String sep, String[] val, int first, int count)
        {
            // Overwrites the stored value with the selected range of val joined by sep.
            mValue = String.Join(sep, val, first, count);
            return mValue;
        }
        #endregion
	}
}
