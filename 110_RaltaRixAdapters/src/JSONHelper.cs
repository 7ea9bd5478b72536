/*
 * Builds JSON text by hand from String.Format templates, one for text-matching data and one for
 * URI match rules, escaping string content through Escape. Boolean values are lowercased and enum
 * values are written with their ToString.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace RaltaRix.Adapters
{
	public static class JSONHelper
	{
		public static string ToJSON(TextMatchData data)
		{
			// Doubled braces are literal braces in String.Format; the booleans are lowercased
			// because .NET prints True and False, and the escape key is always written as false.
			string format = "{{\"text\":\"{0}\",\"mode\":\"{1}\",\"ignoreCase\":{2},\"escape\":false,\"trimSpaces\":{3}}}";
			object[] args = {
				Escape(data.Text, (data.Mode == TextMatchMode.Regex)),
				data.Mode,
				data.IgnoreCase.ToString().ToLower(),
				data.TrimSpaces.ToString().ToLower()
			};
			string result = String.Format(format, args);
			return result;
		}

		public static string ToJSON(RaltaRix.Adapters.MatchRules.UriMatchRule uri)
		{
			// Each URI part is inserted unquoted, as the output of a ToJSON call, while Port is
			// written as its plain ToString.
			String format = "{{\"protocol\":{0},\"hostname\":{1},\"pathname\":{2},\"port\":{3},\"search\":{4},\"hash\":{5}}}";
			Object[] args = {
								ToJSON(uri.Scheme),
								ToJSON(uri.Host),
								ToJSON(uri.Path),
								uri.Port,
								ToJSON(uri.Query),
								ToJSON(uri.Fragment)
							};
			string result = String.Format(format, args);
			return result;
		}

		public static string Escape(string text)
		{
			return Escape(text, false);
		}

		public static string Escape(string text, bool isRegex)
		{
			StringBuilder jsonFragmentBuilder = new StringBuilder(text);
            // escape backslash embedded in Uri
            jsonFragmentBuilder.Replace(@"\", @"\\");
            jsonFragmentBuilder.Replace("\n", @"\n");
            jsonFragmentBuilder.Replace("\r", @"\r");
            jsonFragmentBuilder.Replace("\t", @"\t");
      		// A quote gains a backslash, so He said "hi" becomes He said \"hi\".
      		jsonFragmentBuilder.Replace("\"", "\\\"");
			return jsonFragmentBuilder.ToString();
		}

	}
}
