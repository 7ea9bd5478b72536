/*
 * Provides string helpers as an injectable service. Concat, the untyped Format overloads, Equals,
 * the regex helpers, Length, Contains and IsDBNullOrEmpty are computed here with plain .NET calls.
 * The typed Format overloads near the end forward to the injected IStringService. Nothing is
 * cached between calls, and each regex helper parses its pattern anew.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Torrovio.RaltaRix;

namespace Torrovio.Controls.Services
{
    [ExcludeFromCodeCoverage]
    [Service( typeof( ILegacyStringService ), ServiceType.Bean )]
    public class LegacyStringService : ILegacyStringService
    {
        readonly IStringService mStringService;

        public LegacyStringService(IStringService stringService)
        {
            mStringService = stringService;
        }

        #region Concat

        /// <summary>
        /// String + treats null as empty, so Concat(null, "a") gives "a" and Concat(null, null)
        /// gives "" rather than null.
        /// </summary>
        public string Concat( string stringValue, string stringAdd )
        {
            return stringValue + stringAdd;
        }

        public string Concat( string stringValue, string stringAdd1, string stringAdd2 )
        {
            return stringValue + stringAdd1 + stringAdd2;
        }

        public string Concat( string stringValue, string stringAdd1, string stringAdd2, string stringAdd3 )
        {
            return stringValue + stringAdd1 + stringAdd2 + stringAdd3;
        }

        public string Concat( string stringValue, string stringAdd1, string stringAdd2, string stringAdd3,
            string stringAdd4 )
        {
            return stringValue + stringAdd1 + stringAdd2 + stringAdd3 + stringAdd4;
        }

        /// <summary>
        /// Builds the result by repeated += onto a new string each pass. Null items add nothing,
        /// but a null list throws in the foreach.
        /// </summary>
        public string Concat( params string[] list )
        {
            string stringResult = string.Empty;
            foreach ( string s in list )
                stringResult += s;

            return stringResult;
        }

        #endregion

        #region Format

        public string Format( string formatString, string stringValue0 )
        {
            return string.Format( formatString, stringValue0 );
        }

        public string Format( string formatString, string stringValue0,
            string stringValue1 )
        {
            return string.Format( formatString, stringValue0, stringValue1 );
        }

        public string Format( string formatString, string stringValue0,
            string stringValue1, string stringValue2 )
        {
            return string.Format( formatString, stringValue0, stringValue1, stringValue2 );
        }

        public string Format( string formatString, string stringValue0,
            string stringValue1, string stringValue2, string stringValue3 )
        {
            // The four values are gathered into one array, which string.Format takes as its
            // argument list.
            return string.Format( formatString, [stringValue0, stringValue1, stringValue2, stringValue3] );
        }

        #endregion

        #region Equals
        public bool Equals( string string0, string string1, StringComparison stringComparisonType )
        {
            // string.Compare orders null before any string and treats two nulls as equal. So
            // Equals(null, null, ...) is true, and Equals(null, "", ...) is false.
            return string.Compare( string0, string1, stringComparisonType ) == 0;
        }
        #endregion

        #region IsRegexMatch

        public bool IsRegexMatch( string stringValue, string expression )
        {
            // The pattern is parsed on every call, and an invalid pattern throws ArgumentException
            // to the caller.
            var r = new Regex( expression );
            return r.IsMatch( stringValue );
        }

        #endregion

        #region RegexReplace

        public string RegexReplace( string stringValue, string expression, string newValue )
        {
            var r = new Regex( expression );
            return r.Replace( stringValue, newValue );
        }

        /// <summary>
        /// count limits the number of replacements, with -1 meaning all, and startat is the index
        /// where searching begins. For example, pattern "a" on "aaaa" with "b", count 2 and startat
        /// 1 gives "abba".
        /// </summary>
        public string RegexReplace( string stringValue, string expression, string newValue, int count,
            int startat )
        {
            var r = new Regex( expression );
            return r.Replace( stringValue, newValue, count, startat );
        }

        public string RegexReplace( string stringValue, string expression, string newValue, int count )
        {
            var r = new Regex( expression );
            return r.Replace( stringValue, newValue, count );
        }

        #endregion

        #region Length
        public int Length( string stringValue )
        {
            // A null string throws here rather than giving 0.
            return stringValue.Length;
        }
        #endregion
 
        #region Contains
        public bool Contains( string stringValue, string seekString)
        {
            // A null or empty source gives false before IndexOf runs. So Contains("", "") is
            // false, while Contains("abc", "") is true because IndexOf of an empty string is 0.
            // IndexOf(string) compares using the current culture.
            if (!string.IsNullOrEmpty(stringValue) && stringValue.IndexOf(seekString) > -1)
                return true;
            
            return false;
        }
        #endregion

        #region IsDBNullOrEmpty
        public bool IsDBNullOrEmpty( object input )
        {
            if ( input == null || input == DBNull.Value )
                return true;

            var str = input as string;

            // Among non-null inputs only the empty string counts. Any other object, such as 0 or
            // the blank string " ", gives false.
            return str != null && string.IsNullOrEmpty( str );
        }
        #endregion

        #region Format (typed)

        public string Format( string formatString, params string[] list)
        {
            // From here on the calls go to IStringService, so the formatting rules for these typed
            // values are that service's.
            return mStringService.Format( formatString, list );
        }

        public string Format( string formatString, int intValue )
        {
            return mStringService.Format( formatString, intValue );
        }

        public string Format( string formatString, double doubleValue )
        {
            return mStringService.Format( formatString, doubleValue );
        }

        public string Format( string formatString, decimal decimalValue )
        {
            return mStringService.Format( formatString, decimalValue );
        }

        public string Format( string formatString, bool boolValue )
        {
            return mStringService.Format( formatString, boolValue );
        }

        public string Format( string formatString, DateTime datetimeValue )
        {
            return mStringService.Format( formatString, datetimeValue );
        }

        #endregion
    }
}
