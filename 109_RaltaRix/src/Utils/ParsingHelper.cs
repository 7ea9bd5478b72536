/*
 * Pulls parameter names such as "@id" out of command text by scanning for the marker and cutting
 * each name at the next delimiter character.
 */
using System;
using System.Collections.Generic;

using RaltaRix.DynamicMembers.Extensions;

namespace RaltaRix.Utils {
	public static class ParsingHelper {

		public static ICollection<String> ExtractParamNames(string text, bool includeParamSymbol) {
			return ExtractParamNames(text, includeParamSymbol, "@");
		}
		public static ICollection<String> ExtractParamNames(string text, bool includeParamSymbol, string paramSymbol) {
			int start = 0;
			List<String> results = new List<string>();
			while (true) {
				int index = text.IndexOf(paramSymbol, start);
				// A marker at the very end has no name after it and ends the scan.
				if (index == -1 || index == (text.Length - 1))
					break;
				// A doubled marker such as "@@" is an escape and is skipped whole.
				if (text.Substring(index + 1).StartsWith(paramSymbol)) {
					start = index + 2;
					continue;
				}
				const string DEFAULT_DELIMITERS = " ',;()*&^%$#!~`<>+=|.\"\r\n";
				int paramEnd = text.IndexOfAny(DEFAULT_DELIMITERS.ToCharArray(), index);
				if (paramEnd == -1) {
					var item = text.Substring(index + 1);
					if (includeParamSymbol)
						item = paramSymbol + item;
					if (results.Contains(item)) {
						break;
					}
					else {
						results.Add(item);
					}
					break;
				}
				else {
					// For "x=@a, y=@b, z=@a" the names are a and b, with the marker prefixed when
					// includeParamSymbol is set; the repeated a is not added again.
					var item = text.Substring(index + 1, paramEnd - index - 1);
					if (includeParamSymbol)
						item = paramSymbol + item;
					if (!results.Contains(item)) {
						results.Add(item);
					}
					start = paramEnd;
				}
				continue;
			}
			return results;
		}
	}
}
