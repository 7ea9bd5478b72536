using Alternet.Editor;
using Torrovio.Design.Services;
using Torrovio.Design.UI.Behaviors;
using Torrovio.Scripting.Design.UI.Controls;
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
