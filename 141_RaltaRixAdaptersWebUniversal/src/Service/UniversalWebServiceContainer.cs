/*
 * Hands out web sharing services per browser type from process-wide caches. Each request first
 * reads the adapter's BypassMultiProfile option. When it is true, one legacy
 * UniversalWebSharingService per browser type is created on demand and shared by all such
 * adapters. Otherwise a BrowserConnectionManager per browser type is created lazily and provides a
 * proxy for the adapter. Each cache has its own lock, so each entry is created once per browser
 * type.
 */
using System.Collections.Generic;
using RaltaRix.Adapters.Web.Universal.MultiProfile;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.Universal.Service
{
	public static class UniversalWebServiceContainer
	{
		private const string ClassName = nameof(UniversalWebServiceContainer);
		/// <summary>
		/// Holds legacy services keyed by browser type. Only GetOrCreateLegacySharingService adds
		/// to it.
		/// </summary>
		private static readonly SafeDictionary<BrowserType, UniversalWebSharingService>
			mSharingServicesDictionary = new SafeDictionary<BrowserType, UniversalWebSharingService>();

		/// <summary>
		/// Connection managers are created on first request and are never removed here.
		/// </summary>
		private static readonly SafeDictionary<BrowserType, BrowserConnectionManager>
			mBrowserManagerDictionary = new SafeDictionary<BrowserType, BrowserConnectionManager>();

		private static readonly object mSharingServicesLock = new object();
		private static readonly object mBrowserManagerLock = new object();

		public static IUniversalWebSharingService GetUniversalWebSharingService(UniversalWebAdapter adapter)
		{
			// Use legacy path if multi-profile is explicitly disabled via the adapter configuration.
			if (ShouldBypassMultiProfile(adapter))
			{
				// On this path only the browser type matters, so every bypassing adapter of the
				// same type gets the same service.
				return GetOrCreateLegacySharingService(adapter.BrowserType);
			}

			// Multi-profile or single-env path - through connection manager
			var manager = GetConnectionManager(adapter.BrowserType);
			return manager.GetSharingServiceProxy(adapter);
		}

		/// <summary>
		/// Returns true if multi-profile environment support is enabled for the given adapter.
		/// </summary>
		public static bool GetMultiProfileEnabled(UniversalWebAdapter adapter)
		{
			if (ShouldBypassMultiProfile(adapter))
			{
				return false;
			}

			// Calling this creates the connection manager for the browser type if none exists yet.
			return GetConnectionManager(adapter.BrowserType).MultiProfileEnabled;
		}

		/// <summary>
		/// Gets all registered Edge UniversalWeb adapters.
		/// </summary>
		/// <returns>A list of registered UniversalWebAdapters.</returns>
		public static List<UniversalWebAdapter> GetAllRegisteredEdgeAdapters()
		{
			// For Browser-level service
			if (mSharingServicesDictionary.ContainsKey(BrowserType.Edge))
			{
				// Once a legacy Edge service exists, it answers this call and the connection
				// manager is not consulted.
				return mSharingServicesDictionary[BrowserType.Edge].GetAllRegisteredEdgeAdapters();
			}

			// Without a legacy Edge service, the list comes from the Edge connection manager,
			// which is created here if needed.
			var connectionManager = GetConnectionManager(BrowserType.Edge);
			return connectionManager.GetAllRegisteredAdapters();
		}

		/// <summary>
		/// Gets or creates a legacy singleton sharing service for backwards compatibility.
		/// Used when multi-profile is explicitly disabled via the adapter setting.
		/// </summary>
		private static IUniversalWebSharingService GetOrCreateLegacySharingService(BrowserType browserType)
		{
			const string MY_CLASS = ClassName + "." + nameof(GetOrCreateLegacySharingService);

			lock (mSharingServicesLock)
			{
				// The check and the creation happen under the same lock, so two concurrent callers
				// cannot each create a service.
				if (!mSharingServicesDictionary.ContainsKey(browserType))
				{
					Diagnostic.TraceInfo(TraceCategory.WEB,
						$"{MY_CLASS}: Creating legacy sharing service for browser type {browserType}.");
					mSharingServicesDictionary[browserType] = new UniversalWebSharingService(null);
					// The service is created with null and then initialized with the browser
					// type's name, for example "Edge".
					mSharingServicesDictionary[browserType].Initialize(browserType.ToString(), null);
				}

				return mSharingServicesDictionary[browserType];
			}
		}

		private static BrowserConnectionManager GetConnectionManager(BrowserType browserType)
		{
			lock (mBrowserManagerLock)
			{
				if (!mBrowserManagerDictionary.ContainsKey(browserType))
				{
					mBrowserManagerDictionary[browserType] = new BrowserConnectionManager(browserType);
				}

				// Always returns the single cached manager for this browser type.
				return mBrowserManagerDictionary[browserType];
			}
		}

		/// <summary>
		/// Checks whether multi-profile should be bypassed by explicit adapter configuration.
		/// </summary>
		private static bool ShouldBypassMultiProfile(UniversalWebAdapter adapter)
		{
			// Config option BypassMultiProfile: TRUE to bypass multi-profile support.
			bool.TryParse(adapter.GetAdvancedConfigOption("BypassMultiProfile", false), out var bypassMultiProfile);
			// A missing value, or one bool.TryParse rejects, leaves false, so multi-profile
			// support is used unless the option parses as true.
			return bypassMultiProfile;
		}
	}
}
