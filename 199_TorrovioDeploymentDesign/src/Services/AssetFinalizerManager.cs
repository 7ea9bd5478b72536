/*
 * Holds the finalizers that run after an asset package is built, kept in two registration lists.
 * GetFinalizers filters both lists by package type and returns primary finalizers before secondary
 * ones, each group in registration order.
 */
using Torrovio.Deployment.Design.AssetFinalizers;
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Deployment.Design.Services
{
	/// <summary>
	/// Registered as a singleton, so finalizers registered by any caller are seen by every later
	/// GetFinalizers call.
	/// </summary>
	[Service(typeof(IAssetFinalizerManager), ServiceType.Singleton, SupportedContainers.MdiClient)]
	public class AssetFinalizerManager : IAssetFinalizerManager
	{
		readonly List<IAssetFinalizer> mPrimaryAssetFinalizers = new List<IAssetFinalizer>();
		readonly List<IAssetFinalizer> mSecondaryAssetFinalizers = new List<IAssetFinalizer>();

		public void RegisterPrimaryFinalizer(IAssetFinalizer assetFinalizer)
		{
			if (assetFinalizer == null)
			{
				throw new ArgumentNullException("assetFinalizer");
			}

			// No duplicate check: a finalizer registered twice is returned twice.
			mPrimaryAssetFinalizers.Add(assetFinalizer);
		}

		public void RegisterSecondaryFinalizer(IAssetFinalizer assetFinalizer)
		{
			if (assetFinalizer == null)
			{
				throw new ArgumentNullException("assetFinalizer");
			}

			mSecondaryAssetFinalizers.Add(assetFinalizer);
		}

		public IEnumerable<IAssetFinalizer> GetFinalizers(PackageType packageType)
		{
			// A new list is built on each call, so changing the result never alters the registered
			// lists.
			var activeFinalizers = new List<IAssetFinalizer>();
			foreach (var finalizer in mPrimaryAssetFinalizers.Concat(mSecondaryAssetFinalizers))
			{
				if (finalizer.Supports(packageType))
				{
					activeFinalizers.Add(finalizer);
				}
			}

			return activeFinalizers;
		}
	}
}
