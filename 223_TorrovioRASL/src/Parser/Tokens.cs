namespace Torrovio.RASL.Parser
{
	/// <summary>
	/// The text of the RASL tokens the tokenizer tells apart by their value.
	/// </summary>
	public static class Tokens
	{
		public const string EQUALS = "==";
		public const string NOT_EQUALS = "!=";
		public const string GREATER_THAN = ">";
		public const string GREATER_THAN_OR_EQUALS = ">=";
		public const string LESS_THAN = "<";
		public const string LESS_THAN_OR_EQUALS = "<=";
		public const string OPEN_BRACE = "{";
		public const string CLOSE_BRACE = "}";
		public const string OPEN_PARENTHESIS = "(";
		public const string CLOSE_PARENTHESIS = ")";
		public const string OPEN_BRACKET = "[";
		public const string CLOSE_BRACKET = "]";
		public const string COMMA = ",";
		public const string SEMICOLON = ";";
		public const string COLON = ":";
		public const string UNDERSCORE = "_";
		public const string ASSIGN = "=";
		public const string ATSYMBOL = "@";
		public const string NEGATIVE = "-";
		public const string COMMENT = "//";
		public const string BEGIN_COMMENT_BLOCK = "/*";
		public const string END_COMMENT_BLOCK = "*/";
		public const string QUOTE = "\"";
		public const string NULL = "null";
	}
}
