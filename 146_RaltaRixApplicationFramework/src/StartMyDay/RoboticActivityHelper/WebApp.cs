/*
 * Describes a web application by URL and browser type read from JSON, with value equality over
 * both strings; the equality operators, Equals and GetHashCode must stay consistent so instances
 * behave correctly as dictionary or set keys.
 */
using System;
using Newtonsoft.Json;

namespace RaltaRix.ApplicationFramework.StartMyDay.RoboticActivityHelper
{
    /// <summary>
    /// The class for handling information about the Web Application.
    /// </summary>
    public class WebApp
    {
        /// <summary>
        /// Gets or sets the Url of the web application.
        /// </summary>
        [JsonProperty("url")]
        public string URL { get; set; }


        /// <summary>
        /// Gets or sets the browser type of the web application.
        /// </summary>
        [JsonProperty("browser")]
        public string BrowserType { get; set; }


        /// <summary>
        /// Check whether other object is equal or not.
        /// </summary>
        /// <param name="a">The instance of Webapp class.</param>
        /// <param name="b">The instance of Webapp class.</param>
        /// <returns>A bool value indicating the both object is same or not. </returns>
        public static bool operator ==(WebApp a, WebApp b)
        {
            // The browser is compared only when the URLs match; string.Compare treats two nulls as
            // equal, so two null references compare equal.
            if (string.Compare(a?.URL, b?.URL) == 0)
                return string.Compare(a?.BrowserType, b?.BrowserType) == 0;
            return false;
        }


        /// <summary>
        /// Check whether other object is not equal.
        /// </summary>
        /// <param name="a">The instance of Webapp class.</param>
        /// <param name="b">The instance of Webapp class.</param>
        /// <returns>A bool value indicating the both object is same or not. </returns>
        public static bool operator !=(WebApp a, WebApp b)
        {
            // Mirrors operator == exactly, so the two operators always give opposite results for
            // the same pair.
            if (string.Compare(a?.URL, b?.URL) == 0)
                return string.Compare(a?.BrowserType, b?.BrowserType) != 0;
            return true;
        }


        /// <inheritdoc/>
        public override bool Equals(object o)
        {
            if (o == null)
                return false;

            WebApp? a = o as WebApp;
            // Both checks go through the overloaded operators rather than reference equality.
            return a != null && this == a;
        }



        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Unchecked lets the multiplication wrap on overflow instead of throwing.
            unchecked
            {
                int urlHash = URL == null ? 0 : StringComparer.CurrentCulture.GetHashCode(URL);
                int browserHash = BrowserType == null ? 0 : StringComparer.CurrentCulture.GetHashCode(BrowserType);
                // For example, urlHash 10 and browserHash 3 give 3970 ^ 3 = 3969.
                return (urlHash * 397) ^ browserHash;
            }
        }
    }
}
