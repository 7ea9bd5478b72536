/*
 * Describes an EHLLAPI host adapter that reuses the WinHllapi adapter as is and only fixes its
 * settings and screen shapes. The constructor turns extended functions off and selects the
 * standard EHLLAPI API type. The two overridden properties are read-only in the designer, so those
 * values cannot be changed there. BuildScreenDefinitions registers two 5250 layouts in the shared
 * TextAdapter.ScreenDefinitions table.
 */
using System.ComponentModel;

namespace RaltaRix.Adapters.Text.Host.BOS.BOSaNova.EHllapi
{
    /// <summary>
	/// BOS aNova EHLLAPI extends the WinHllapi with Enhanced EHLLAPI-specific properties and functionality.
	/// The BOSaNovaEHllapi adapter is based on the HLLAPI standard.
	/// </summary>
	[Designer("RaltaRix.Design.RaltaRixDesigner, RaltaRix.Design")]
	[RaltaRix.Design.Attributes.ExcludeAttributes(RaltaRix.Design.ExcludeComponent.Remoting)]
	[RaltaRix.Design.Attributes.RegisterImageResource("TextAdapter.gif")]
	public class BOSaNovaEHllapiAdapter : RaltaRix.Adapters.Text.Host.WinHllapi.WinHllapiAdapter
	{
		#region Declarative
		/// <summary>
		/// Gets a value indicating whether extended functions have been enabled for this HLLAPI instance.
		/// </summary> 
		[ReadOnly(true)]
		public override bool UseExtendedFunctions
		{
			// Returns the backing field, which the constructor sets to false and nothing here
			// changes.
			get { return mUseExtendedFunctions; }
		}

		/// <summary>
		/// Gets a value indicating whether the WinHllapi instance is set up to use proprietary functions.
		/// </summary>
		[ReadOnly(true)]
		public override RaltaRix.Adapters.Text.Host.WinHllapi.ApiType ApiType
		{
			// Passes the base value through, which reflects mApiType as set in the constructor.
			get { return base.ApiType; }
		}

		#endregion
		
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the BOSaNovaEHllapi class.
		/// </summary>
		public BOSaNovaEHllapiAdapter()
			: base()
        {
			mUseExtendedFunctions = false;
			mApiType = Host.WinHllapi.ApiType.StandardEHllapi;
        }

		#endregion

		#region Methods

		/// <summary>
		/// Builds supported screen definitions.
		/// </summary> 
		protected internal override void BuildScreenDefinitions()
		{
			// 24 rows by 80 columns, keyed by the TN5250m2 host type.
			TextAdapter.ScreenDefinitions.Add(
				BOSaNovaEHllapiHostType.TN5250m2, new RaltaRix.Adapters.Text.Utilities.TextScreenDefinition(
					24, 80, BOSaNovaEHllapiHostType.TN5250m2, true, false, true));

			// 27 rows by 132 columns, keyed by TN5250m5, with the last flag false, unlike the
			// 24x80 entry.
			TextAdapter.ScreenDefinitions.Add(
				BOSaNovaEHllapiHostType.TN5250m5, new RaltaRix.Adapters.Text.Utilities.TextScreenDefinition(
					27, 132, BOSaNovaEHllapiHostType.TN5250m5, true, false, false));
		}

		#endregion


	}
}
