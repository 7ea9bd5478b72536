/*
 * Keeps the startup options for the runtime. GetOptions creates an empty RuntimeOptions on first
 * use if none were set, and SetOptions replaces them and rejects null.
 */
#region Using Directives

using System;

#endregion Using Directives

namespace Torrovio.Runtime.Core.Services;

/// <summary>
/// Stores and returns runtime options specified on application startup.
/// </summary>
[Torrovio.RaltaRix.Service(typeof(IRuntimeOptionsService), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Runtime, Torrovio.RaltaRix.ServicePromotionMode.Promote)]
public class RuntimeOptionsService
	: IRuntimeOptionsService
{

	protected internal RuntimeOptions mOptions;

	/// <summary>
	/// Gets the runtime options.
	/// </summary>
	/// <returns> The <see cref="RuntimeOptions" />.</returns>
	public RuntimeOptions GetOptions()
	{
		// The first read without a prior SetOptions stores a new default instance, and later reads
		// return that same instance.
		return mOptions ?? (mOptions = new RuntimeOptions());
	}

	/// <summary>
	/// Sets the runtime options.
	/// </summary>
	/// <param name="options">The options.</param>
	public void SetOptions(RuntimeOptions options)
	{
		// A null argument throws and the current options stay unchanged.
		mOptions = options ?? throw new ArgumentNullException(nameof(options));
	}
}
