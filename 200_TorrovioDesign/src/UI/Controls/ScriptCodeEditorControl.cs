using Alternet.Editor;
using Torrovio.Design.Services;
using Torrovio.Design.UI.Behaviors;
using System.Windows;

namespace Torrovio.Design.UI.Controls
{
	/// <summary>
	/// A simple script code editor control.
	/// </summary>
	public class ScriptCodeEditorControl : BaseEditorControl
	{
		/// <summary>
		/// Gets language syntax.
		/// </summary>
		public override SyntaxMode Syntax => SyntaxMode.CSharp;
	}
}
