/*
 * Ends the application on the UI thread, either through an orderly WPF shutdown or by exiting the
 * process at once.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Runtime.Core.Services;

[ExcludeFromCodeCoverage]
[Service(typeof(IApplicationTerminationService), ServiceType.GloballyShared, SupportedContainers.RobotPackage | SupportedContainers.Robotic | SupportedContainers.Robot)]
public class ApplicationTerminationService(IUIThreadInvoker uiThreadInvoker) : IApplicationTerminationService
{
	private readonly IUIThreadInvoker mUiThreadInvoker = uiThreadInvoker;

	public void Shutdown()
	{
		mUiThreadInvoker.Invoke((Action)delegate
		{
			Application.Current.Shutdown();
		});
	}

	public void Kill()
	{
		// Environment.Exit ends the process with code 0 immediately, skipping the WPF shutdown
		// sequence that Shutdown runs.
		mUiThreadInvoker.Invoke((Action)delegate
		{
			Environment.Exit(0);
		});
	}
}
