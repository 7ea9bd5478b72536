/*
 * Builds runtime packages: it checks that name, path and stream are given, resolves an
 * IRuntimePackage from the DI provider and initializes it with them.
 */
#region Using Directives

using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

using System;
using System.IO;

#endregion Using Directives

namespace Torrovio.Runtime.Core.Services;

/// <summary>
/// Default implementation of <see cref="IRuntimePackageFactory"/>.
/// </summary>
[Service(typeof(IRuntimePackageFactory), ServiceType.Transient, SupportedContainers.All)]
public class RuntimePackageFactory
	: IRuntimePackageFactory
{
	#region Private Fields

	private readonly IDIProvider mDIProvider;

	#endregion Private Fields

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="RuntimePackageFactory"/> class.
	/// </summary>
	/// <param name="diProvider">The dependency injection provider.</param>
	public RuntimePackageFactory(IDIProvider diProvider)
	{
		mDIProvider = diProvider;
	}

	#endregion Constructors

	#region Public Methods

	/// <summary>
	/// Creates the specified runtime package.
	/// </summary>
	/// <param name="packageName">Name of the package.</param>
	/// <param name="packagePath">The package path.</param>
	/// <param name="stream">The stream.</param>
	/// <returns>The <see cref="IRuntimePackage" />.</returns>
	public IRuntimePackage Create(string packageName, string packagePath, Stream stream)
	{
		// A blank name or path throws ArgumentNullException, just as a null stream does.
		if (string.IsNullOrWhiteSpace(packageName))
		{
			throw new ArgumentNullException(nameof(packageName));
		}

		if (string.IsNullOrWhiteSpace(packagePath))
		{
			throw new ArgumentNullException(nameof(packagePath));
		}

		if (stream == null)
		{
			throw new ArgumentNullException(nameof(stream));
		}

		// The resolved instance must also implement IRuntimePackageInitialize, or the cast throws
		// InvalidCastException. The stream is passed to Initialize as given.
		IRuntimePackage package = mDIProvider.GetInstance<IRuntimePackage>();
		((IRuntimePackageInitialize)package).Initialize(packageName, packagePath, stream);
		return package;
	}

	#endregion Public Methods
}
