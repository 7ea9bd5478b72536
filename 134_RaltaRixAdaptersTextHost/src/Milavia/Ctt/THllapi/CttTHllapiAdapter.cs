/*
 * Wires a WinHllapi-based adapter to the CTT THLLAPI session, screen and field classes. The
 * constructor turns off extended functions and serialized WinHllapi access and turns on fast field
 * queries, which later makes the screen look only for unprotected fields. CreateSession builds the
 * session, copies the host-window setting into it and keeps it in mSession. BuildScreenDefinitions
 * registers two 24x80 layouts, for the 6530 type and a generic one.
 */
using System.ComponentModel;

namespace RaltaRix.Adapters.Text.Host.Milavia.Ctt.THllapi
{
	/// <summary>
	/// ApiType below always returns StandardWinHllapi and is hidden from property browsing.
	/// </summary>
	[Designer("RaltaRix.Design.RaltaRixDesigner, RaltaRix.Design")]
	[RaltaRix.Design.Attributes.RegisterImageResource("TextAdapter.gif")]
	[RaltaRix.Design.Attributes.ExcludeAttributes(RaltaRix.Design.ExcludeComponent.Remoting)]
	public class CttTHllapiAdapter : RaltaRix.Adapters.Text.Host.WinHllapi.WinHllapiAdapter
	{
		#region Declarative
		/// <summary>
		/// Gets a value indicating whether extended functions have been enabled for this HLLAPI instance.
		/// </summary>
		[ReadOnly(true)]
		public override bool UseExtendedFunctions
		{
			get { return mUseExtendedFunctions; }
		}

		/// <summary>
		/// Gets a value indicating whether the WinHllapi instance is set up to use proprietary functions.
		/// </summary>
		[Browsable(false)]
		public override RaltaRix.Adapters.Text.Host.WinHllapi.ApiType ApiType
		{
			get { return RaltaRix.Adapters.Text.Host.WinHllapi.ApiType.StandardWinHllapi; }
		}

		#endregion


		/// <summary>
		/// Initializes a new instance of the CttTHllapiAdapter class.
		/// </summary>
		public CttTHllapiAdapter()
			: base()
		{
			mUseExtendedFunctions = false;
			// Makes CttTHllapiScreen.FindNextField search with NextUnprotected instead of Next.
			this.FastFieldQuery = true;
			// Read back by CttTHllapiSession's constructor through SerializeWinhllapiAccess, so
			// the session also runs without serialized access.
			mSerializeWinhllapiAccess = false;
		}
        
		protected override RaltaRix.Adapters.Text.NativeClasses.NativeSession CreateSession()
		{
			CttTHllapiSession CttTHllapiSessions = new CttTHllapiSession(this);
			// Copied once at creation, so later changes to the adapter's setting do not reach this
			// session.
			CttTHllapiSessions.ShowWinhllapiHostWindow = this.ShowWinhllapiHostWindow;
			mSession = CttTHllapiSessions;
			return mSession;
		}

		/// <summary>
		/// Builds supported screen definitions.
		/// </summary>
		protected internal override void BuildScreenDefinitions()
		{
			TextAdapter.ScreenDefinitions.Add(
				CttTHllapiHostType.Tandem6530, new RaltaRix.Adapters.Text.Utilities.TextScreenDefinition(
					24, 80, CttTHllapiHostType.Tandem6530, true, false, true));

			// Same size as the 6530 entry, but with every flag false.
			TextAdapter.ScreenDefinitions.Add(
				CttTHllapiHostType.Other, new RaltaRix.Adapters.Text.Utilities.TextScreenDefinition(
					24, 80, CttTHllapiHostType.Other, false, false, false));
		}
	}
}
