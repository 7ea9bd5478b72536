/*
 * A lexed token with its text, start position and length in the source, its type, and keyword and
 * trivia flags.
 */
using System.Diagnostics;

namespace Torrovio.RASL.Parser
{
	[DebuggerDisplay("{Value} {Index}:{Length} [{TokenType}]")]
	public class Token
	{
		/// <summary>
		/// This is the inclusive end position: Index 4 with Length 3 gives 6.
		/// </summary>
		public int RightIndex { get { return Index + Length - 1; } }

		public TokenType TokenType;
		public int Index;
		public int Length;
		public string Value;
		public bool IsKeyword;
		public Keyword Keyword;
		public bool IsTrivia;

		public override string ToString()
		{
			return Value;
		}
	}
}
