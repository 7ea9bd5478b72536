/*
 * Holds the settings for matching a string: the expected text, a match mode, case handling, a
 * culture and a space-trimming flag. Wildcard and Regex modes compile a regular expression through
 * TextMatchHelper and cache it until the text, mode or case setting changes. Other modes hand
 * everything to TextMatchHelper.IsMatch on each call. The string constructor parses the
 * MODE|IGNORECASE|CULTURE|TEXT form that ToString writes, and equality and hashing use text, mode,
 * case and culture.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Drawing.Design;
using System.Globalization;
using Torrovio.RaltaRix;

namespace RaltaRix.Adapters {
    [TypeConverter("RaltaRix.Adapters.TextMatchDataConverter,RaltaRix.Adapters")]
    [Description("Contains properties needed for regex text matching.")]
    public class TextMatchData : ICloneable
    {
        /// <summary>
        /// Mode, ignore-case, culture and text, in that order. The string constructor reads the
        /// same layout.
        /// </summary>
        private const string FORMAT = "{0}|{1}|{2}|{3}";
        private CultureInfoData mCulture = CultureInfoData.UserCulture;
        private bool mIgnoreCase = true;
        private TextMatchMode mMode;
        private Regex mRegex;
        /// <summary>
        /// Marks the cached regex as valid. A flag is used instead of a null check, so whatever the
        /// helper returned is reused until a setter resets it.
        /// </summary>
        private bool mRegexCompiled;
        private bool mTrimSpaces = true;
        private string mText = "";

        public TextMatchData()
        {
        }

        public TextMatchData(string text)
        {
            if (text == null) {
                throw new ArgumentNullException("text");
            }

            // Each field runs from start to the next '|'. The text is everything after the third
            // separator, so it may itself contain '|', and nothing after that separator leaves the
            // text empty.
            int start = 0;
            int index = text.IndexOf('|');
            
            if (index > -1) {
                string tempMode = text.Substring(start, index);
                // Enum.IsDefined matches the exact member name, such as Wildcard, so the
                // case-insensitive parse only sees names already accepted.
                if (Enum.IsDefined(typeof(TextMatchMode), tempMode)) {
                    mMode = (TextMatchMode)Enum.Parse(typeof(TextMatchMode), tempMode, true);
                    start = index + 1;

                    //find ignoreCase
                    index = text.IndexOf('|', start);
                    // index > start rejects an empty field, which throws below. bool.TryParse
                    // accepts true or false in any letter case.
                    if (index > start) {
                        string tempIgnoreCase = text.Substring(start, index - start);
                        if (bool.TryParse(tempIgnoreCase, out this.mIgnoreCase)) {
                            start = index + 1;

                            //find culture
                            index = text.IndexOf('|', start);
                            // If no third separator follows, the culture and text keep their
                            // defaults and no error is raised.
                            if (index > start) {
                                string tempCulture = text.Substring(start, index - start);
                                try {
                                    mCulture = new CultureInfoData(tempCulture);
                                    start = (index + 1);
                                    if (start < text.Length) {
                                        mText = text.Substring(start);
                                    }
                                } catch(Exception exception) {
                                    // Any failure from CultureInfoData is rethrown as
                                    // ArgumentException with the cause attached.
                                    throw new ArgumentException("The " + nameof(text) + " parameter is not properly formatted. The format " +
                                        "should be MODE|IGNORECASE|CULTURE|TEXT. Culture is invalid.", nameof(text), exception);
                                }
                            }
                        } else {
                            throw new ArgumentException("The " + nameof(text) + " parameter is not properly formatted. The format " +
                                "should be MODE|IGNORECASE|CULTURE|TEXT. Ignore case is invalid.", nameof(text));
                        }
                    } else {
                        throw new ArgumentException("The " + nameof(text) + " parameter is not properly formatted. The format " +
                            "should be MODE|IGNORECASE|CULTURE|TEXT.", nameof(text));
                    }
                } else {
                    throw new ArgumentException("The " + nameof(text) + " parameter is not properly formatted. The format " + 
                        "should be MODE|IGNORECASE|CULTURE|TEXT. Mode is invalid.", nameof(text));
                }
            } else {
                throw new ArgumentException("The " + nameof(text) + " parameter is not properly formatted. The format " +
                    "should be MODE|IGNORECASE|CULTURE|TEXT.", nameof(text));
            }
        }

        /// <summary>
        /// Returns a new instance on each call, so changing it does not affect other callers.
        /// </summary>
        public static TextMatchData Empty {
            get {
                return new TextMatchData();
            }
        }

        [Description("Gets or sets the culture that will be used when matching this text.")]
        public virtual CultureInfoData Culture {
            get {
                return mCulture;
            }
            set {
                // Setting null restores the user culture rather than storing null.
                if (value == null) {
                    mCulture = CultureInfoData.UserCulture;
                } else {
                    mCulture = value;
                }
            }
        }

        [TypeConverter("RaltaRix.Adapters.LongPropertyConverter,RaltaRix.Adapters")]
        [DefaultValue("")]
        [NotifyParentProperty(true)]
        [Description("Gets or sets the expected text for this control.")]
        public virtual string Text {
            get {
                return mText;
            }
            // Null is stored as an empty string. Changing the text invalidates the cached regex.
            set {
                if (value == null) {
                    mText = "";
                } else {
                    mText = value;
                }
                mRegex = null;
                mRegexCompiled = false;
            }
        }

        [DefaultValue(TextMatchMode.Simple)]
        [Description("Gets or sets what type of pattern matching is done when matching the text.")]
        public virtual TextMatchMode Mode {
            get {
                return mMode;
            }
            set {
                mMode = value;
                mRegex = null;
                mRegexCompiled = false;
            }
        }

        [DefaultValue(true)]
        [Description("Gets or sets whether character case is ignored when matching text.")]
        public virtual bool IgnoreCase {
            get {
                return mIgnoreCase;
            }
            set {
                mIgnoreCase = value;
                mRegex = null;
                mRegexCompiled = false;
            }
        }

        /// <summary>
        /// Not part of the cached regex, equality, hashing or the string form. It only reaches
        /// TextMatchHelper.IsMatch in the non-regex modes.
        /// </summary>
        [DefaultValue(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public virtual bool TrimSpaces {
            get {
                return mTrimSpaces;
            }
            set {
                mTrimSpaces = value;
            }
        }

        [Browsable(false)]
        public virtual Regex Regex {
            get {
                // Compiled on first read for Wildcard and Regex. For every other mode this returns
                // null and nothing is cached. Culture and TrimSpaces do not affect the regex,
                // which is why their setters leave the cache alone.
                switch (Mode) {
                    case TextMatchMode.Wildcard:
                        if (!mRegexCompiled) {
                            mRegex = TextMatchHelper.CompileWildcard(Text, IgnoreCase, false);
                            mRegexCompiled = true;
                        }
                        return mRegex;

                    case TextMatchMode.Regex:
                        if (!mRegexCompiled) {
                            mRegex = TextMatchHelper.CompileRegex(Text, IgnoreCase, false);
                            mRegexCompiled = true;
                        }
                        return mRegex;
                }
                return null;
            }
        }


        public virtual bool IsMatch(string text) {
            switch (Mode) {
                case TextMatchMode.Wildcard:
                case TextMatchMode.Regex:
                    // In the regex modes, null input never matches.
                    if (Regex == null || text == null) return false;
                    return this.Regex.IsMatch(text);
                default:
                    // Other modes compare on every call, using the culture and the TrimSpaces
                    // flag.
                    return TextMatchHelper.IsMatch(Mode, text, Text, IgnoreCase, Culture.CultureInfo, false, TrimSpaces);
            }
        }

        public override bool Equals(Object obj) {
            TextMatchData tMatch = obj as TextMatchData;
            if (tMatch != null) {
                return Culture == tMatch.Culture
                    && Mode == tMatch.Mode
                    && IgnoreCase == tMatch.IgnoreCase
                    && Text == tMatch.Text;
            }
            // Objects of other types fall back to reference equality.
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            // XOR of the same four fields that Equals compares, so equal instances hash the same.
            return Text.GetHashCode() ^ Mode.GetHashCode() ^ IgnoreCase.GetHashCode() ^ Culture.GetHashCode();
        }

        public override string ToString() {
            // Writes the form the string constructor parses, with the culture's ToString as the
            // third field.
            return string.Format(FORMAT, this.Mode, this.IgnoreCase, this.Culture, this.Text);
        }

        public static bool operator ==(TextMatchData tmd1, TextMatchData tmd2) {
            // Casting to object makes the null checks compare references instead of calling this
            // operator again.
            object lh = tmd1;
            object rh = tmd2;

            if(lh == null && rh == null) {
                return true;
            } else if (lh == null || rh == null) {
                return false;
            }
            return tmd1.Equals(tmd2);
        }

        public static bool operator !=(TextMatchData tmd1, TextMatchData tmd2) {
            object lh = tmd1;
            object rh = tmd2;

            if(lh == null && rh == null) {
                return false;
            } else if (lh == null || rh == null) {
                return true;
            }
            return !tmd1.Equals(tmd2);
        }

        public object Clone() {
            TextMatchData _clone = new TextMatchData();
            // The culture is cloned so the copy does not share it. Text, Mode and IgnoreCase are
            // set through the properties, which leaves the copy's regex cache empty.
            _clone.Culture = (CultureInfoData)this.Culture.Clone();
            _clone.IgnoreCase = this.IgnoreCase;
            _clone.Mode = this.Mode;
            _clone.Text = this.Text;
            return _clone;
        }
    }
}
