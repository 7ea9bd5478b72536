/*
 * Picks the initializer for one asset deployment file from its name alone. Names containing
 * "_xray_" get the X-Ray initializer and all others get the default one, both obtained from the DI
 * provider.
 */
using Torrovio.Deployment.Design.AssetFileInitializers;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using RaltaRix.Design;
using System;

namespace Torrovio.Deployment.Design.Services
{
	/// <summary>
	/// Factory service that creates an action to initialize asset deployment files
	/// </summary>
	[Service(typeof(IAssetFileInitializerFactory), ServiceType.Factory, SupportedContainers.MdiClient)]
	public class AssetFileInitializerFactory : IAssetFileInitializerFactory
	{
		Torrovio.Shared.IDIProvider mDiProvider;

		public AssetFileInitializerFactory(Torrovio.Shared.IDIProvider diProvider)
		{
			mDiProvider = diProvider;
		}

		/// <summary>
		/// Creates an action to be applied to an asset deployment file
		/// </summary>
		/// <param name="itemFile">The deployment file to have an action applied to</param>
		public IAssetFileInitializer CreateAssetFileInitializer(string itemFile)
		{
			if (string.IsNullOrWhiteSpace(itemFile))
			{
				throw new ArgumentNullException("itemFile");
			}
			IAssetFileInitializer assetFileInitializer;

			// Ordinal, case-sensitive substring test over the whole string, so "pump_xray_1.xml"
			// matches while "Pump_XRAY_1.xml" falls to the default initializer.
			if (itemFile.Contains("_xray_"))
			{
				assetFileInitializer = mDiProvider.GetInstance<IXrayAssetFileInitializer>();
			}
			else
			{
				assetFileInitializer = mDiProvider.GetInstance<IDefaultAssetFileInitializer>();
			}

			return assetFileInitializer;
		}
	}
}
