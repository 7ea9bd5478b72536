/*
 * Serializes text and URI match rules into JavaScript object literals, escaping the text so it can
 * sit inside double-quoted string literals.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web
{
  public static class JavascriptHelper
  {
    #region Converting to Javascript
		public static string ToJavascript(TextMatchData data)
		{
			// Doubled braces are literal braces for string.Format; booleans are lower-cased
			// because bool.ToString gives True and False, and mode is written as the enum name.
			string template = "{{\"text\":\"{0}\",\"mode\":\"{1}\",\"ignoreCase\":{2},\"escape\":false,\"trim\":{3}}}";
			return string.Format(template, new object[] {
                                                       Escape(data.Text, data.Mode == TextMatchMode.Regex),
                                                       data.Mode,
                                                       data.IgnoreCase.ToString().ToLower(),
                                                       data.TrimSpaces.ToString().ToLower() });
		}
		
    public static string ToJavascript(UriMatchRule uri)
		{
			string template = "{{\"protocol\":{0},\"hostname\":{1},\"pathname\":{2},\"port\":{3},\"search\":{4},\"hash\":{5}}}";
			// Each URI part except the port is itself serialized through ToJavascript, so the
			// result nests one object per part.
			return string.Format(template, new object[] {
                                                      ToJavascript(uri.Scheme),
                                                      ToJavascript(uri.Host),
                                                      ToJavascript(uri.Path),
                                                      uri.Port,
                                                      ToJavascript(uri.Query),
                                                      ToJavascript(uri.Fragment)});
		}
		#endregion

		#region Escaping Javascript/Regex
		public static string Escape(string text)
		{
			return Escape(text, false);
		}
		
		public static string Escape(string text, bool isRegex)
		{
			// Backslashes are doubled first so the backslashes inserted for newlines and quotes
			// stay single; for example a"b becomes a\"b, and one backslash becomes two.
			StringBuilder result = new StringBuilder(text);
			result.Replace("\\", "\\\\");
			result.Replace("\n", "\\n");
			result.Replace("\r", "\\r");
			result.Replace("\"", "\\\"");
			return result.ToString();
		}
		#endregion
  }
}
