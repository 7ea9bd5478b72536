#region Using Directives

using Torrovio.RaltaRix;

#endregion Using Directives

namespace Torrovio.Runtime.Core.Services;

/// <summary>
/// Allows to get runtime base information like name, version etc.
/// </summary>
[Service(typeof(IRuntimeNameService), ServiceType.Transient, SupportedContainers.RobotManager | SupportedContainers.RuntimeServices | SupportedContainers.StudioPrimaryDebugger)]
public class RuntimeNameService
	: IRuntimeNameService
{
	#region Public Properties

	/// <summary>
	/// Gets the runtime friendly name.
	/// </summary>
	/// <value>The runtime friendly name.</value>
	public string RuntimeFriendlyName => "Torrovio Robot Runtime";

	#endregion Public Properties
}
