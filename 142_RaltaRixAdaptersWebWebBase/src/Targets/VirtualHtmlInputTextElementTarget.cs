/*
 * Text-box target for a text input. TextLength, AppendText and Clear act on InnerText rather than
 * the inherited Value. IsPassword is overridden to false, and InherentlySensitive reports the
 * virtual IsPassword, so a subclass that overrides IsPassword changes it.
 */
using RaltaRix.Adapters.Virtual;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utility;
using Torrovio.RaltaRix;
using Torrovio.Remoting;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Virtual.Web.Interfaces;
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	public class VirtualHtmlInputTextElementTarget : VirtualHtmlInputElementTarget, ITextBoxTarget, ISensitiveControl
	{
		#region Properties
		#region ITarget Members

		public override string VirtualClassName
		{
			get
			{ return "HTMLInputTextElement";}
		}

		#endregion
		#region ITextBoxTarget Members

		[Browsable(false)]
		public override bool IsPassword
		{
			get{return false;}
		}

		[Browsable(false)]
		public override char PasswordChar
		{
			get{return ' ';}
		}

		/// <summary>
		/// Hides the base Value-based TextLength; a null InnerText gives 0.
		/// </summary>
		public int TextLength
		{
			get
			{
				string text = InnerText;
				return text != null ? text.Length : 0;
			}
		}

		#endregion
		#region ISensitiveControl Members

		[Browsable(false)]
		public bool InherentlySensitive
		{
			// False here, but true in the password subclass, whose IsPassword override returns
			// true.
			get{return IsPassword;}
		}

		#endregion
		#endregion

		#region Methods

		#region ITextBoxTarget Members

		public void AppendText(string text)
		{
			// A read then a write of InnerText; null concatenates as empty.
			InnerText = InnerText + text;
		}

		public void Clear()
		{
			InnerText = "";
		}

		#endregion

		#endregion
	}
}
