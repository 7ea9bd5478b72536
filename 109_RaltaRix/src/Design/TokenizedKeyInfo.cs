/*
 * Holds a filter text and two parallel arrays of tokens and their values. The arrays are stored
 * and returned as the same references, and their lengths are never compared.
 */
using System.ComponentModel.Design;

namespace RaltaRix.Design
{
	public class TokenizedKeyInfo : Key
	{
		string mFilterText;
		string[] mTokens;
		string[] mTokenValues;

		public TokenizedKeyInfo(string filterText, string[] tokens, string[] tokenValues)
		{
			mFilterText = filterText;
			mTokens = tokens;
			mTokenValues = tokenValues;
		}

		public string FilterText
		{
			get { return mFilterText; }
		}

		public string[] Tokens
		{
			get { return mTokens; }
		}

		public string[] TokenValues
		{
			get { return mTokenValues; }
		}
	}
}
