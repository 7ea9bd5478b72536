using Torrovio.Core.Shared;

namespace Torrovio.Studio.Workspace.Templates
{
	/// <summary>
	/// Handles template processing for default template
	/// </summary>
	[Registration(RegistrationType.Singleton, typeof(IDefaultTemplateProcessor))]
	public class DefaultTemplateProcessor : BaseTemplateProcessor, IDefaultTemplateProcessor
	{
		/// <summary>
		/// Characters rejected in names handled by the default template, on top of whatever the
		/// base processor checks.
		/// </summary>
		private readonly char[] mInvalidChars = new char[]
		{
			'`', // accent
			'~', // tilde
			'!', // exclamation point
			'@', // at sign
			'#', // pound sign
			'$', // dollar sign
			'%', // percentage sign
			'^', // caret
			'&', // ampersand
			'*', // asterisk
			'(', // left parenthesis
			')', // right parenthesis
			'=', // equal sign
			'+', // plus sign
			'[', // left square bracket
			'{', // left curly brace
			']', // right square bracket
			'}', // right curly brace
			'|', // vertical bar
			';', // semicolon
			'\'', // apostrophe
			',', // comma
			'<', // less than
			'>', // greater than
			'?'  // question mark
		};

		/// <summary>
		/// Returns the shared array itself, so a caller that modifies it changes the rule for every
		/// later call on this singleton.
		/// </summary>
		public override char[] GetInvalidChars()
		{
			return mInvalidChars;
		}
	}
}
