namespace Torrovio.Controls.Services;

using Torrovio.RaltaRix;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Service to perform registration of Syncfusion control usage.
/// </summary>
[ExcludeFromCodeCoverage]
[Service(typeof(ISyncfusionRegistrationService))]
public class SyncfusionRegistrationService : ISyncfusionRegistrationService, IStartupInitialization
{
	/// <summary>
	/// Syncfusion license key
	/// </summary>
	private const string LICENSE_KEY = "YOUR_SYNCFUSION_LICENSE_KEY";

	/// <inheritdoc/>
	public void Initialize()
	{
		// Registration must run before any grid control is created, so it is done during startup
		// initialization.
		Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense(LICENSE_KEY);
	}
}
