/*
 * Exposes the static RaltaRix ExtensionHelper as a service. Initialize hands the container to the
 * helper. GetExtensionTypes forwards to the helper unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Core.ComponentServices
{
  [ExcludeFromCodeCoverage]
  [Service(typeof(IExtensionHelperService))]
  public class ExtensionHelperService : IExtensionHelperService, IStartupInitialization
  {
    private readonly IDIContainer mDiContainer;

    public ExtensionHelperService(IDIContainer diContainer)
    {
      mDiContainer = diContainer;
    }

    public void Initialize()
    {
      // Passes the injected container to the static helper, so later GetExtensionTypes calls run
      // against it.
      global::RaltaRix.DynamicMembers.Extensions.ExtensionHelper.Initialize(mDiContainer);
    }

    public Type[] GetExtensionTypes(object instance)
    {
      return global::RaltaRix.DynamicMembers.Extensions.ExtensionHelper.GetExtensionTypes(instance);
    }
  }
}
