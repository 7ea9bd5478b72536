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
	/// <summary>
	/// Text-input target fixed as a password field. IsPassword is always true and PasswordChar
	/// always '*'. Because the inherited InherentlySensitive returns the virtual IsPassword, it
	/// yields true here. Text, Value, OuterHtml, InnerHtml and InnerText only forward to the base;
	/// their overrides exist to mark them Browsable(false) so the property browser does not show
	/// the content.
	/// </summary>
	public class VirtualHtmlInputPasswordElementTarget : VirtualHtmlInputTextElementTarget
	{
		#region Properties

		#region ITarget Members

		public override string VirtualClassName
		{
			get{return "HTMLInputPasswordElement";}
		}

		#endregion

		#region VirtualHtmlInputElementTarget Members

		/// <summary>
		/// Makes the inherited InherentlySensitive true for this class.
		/// </summary>
		[ReadOnly(true)]
		public override bool IsPassword
		{
			get{return true;}
		}

		[ReadOnly(true)]
		public override char PasswordChar
		{
			get{return '*';}
		}

		[Browsable(false)]
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}

		[Browsable(false)]
		public override string Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				base.Value = value;
			}
		}

		[Browsable(false)]
		public override string OuterHtml
		{
			get
			{
				return base.OuterHtml;
			}
			set
			{
				base.OuterHtml = value;
			}
		}

		[Browsable(false)]
		public override string InnerHtml
		{
			get
			{
				return base.InnerHtml;
			}
			set
			{
				base.InnerHtml = value;
			}
		}

		[Browsable(false)]
		public override string InnerText
		{
			get
			{
				return base.InnerText;
			}
			set
			{
				base.InnerText = value;
			}
		}

		#endregion
		#endregion
	}
}
