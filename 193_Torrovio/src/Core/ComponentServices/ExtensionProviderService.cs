/*
 * Holds a registry of extension providers, as a singleton in the runtime, designer and studio
 * containers. Callers register providers with AddExtensionTypeProvider. GetExtensionMethods then
 * asks every registered provider for the extension methods of a type and joins the answers into
 * one array.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RaltaRix;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
  /// <summary>
  /// Provides methods for adding and getting extensions to components.
  /// </summary>
  [Service(typeof(IExtensionProviderService), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Designer | SupportedContainers.Studio)]
  public class ExtensionProviderService : IExtensionProviderService
  {
    #region Instance Properties

    /// <summary>
    /// List of <see cref="IExtensionProvider"/>(s) available to this component.
    /// </summary>
    protected internal List<IExtensionProvider> ExtensionTypeProviders { get; } = new List<IExtensionProvider>();

    #endregion

    #region IExtensionProviderService

    /// <summary>
    /// Adds an <see cref="IExtensionProvider"/> object to the current component session.
    /// </summary>
    public void AddExtensionTypeProvider(IExtensionProvider extensionProvider)
    {
      if (extensionProvider == null)
      {
        throw new ArgumentNullException(nameof(extensionProvider));
      }

      // Registering the same provider twice is ignored, so its methods are not returned twice.
      if (!ExtensionTypeProviders.Contains(extensionProvider))
      {
        ExtensionTypeProviders.Add(extensionProvider);
      }
    }

    /// <summary>
    /// Returns the extended methods that are relevant for the provided type.
    /// </summary>
    public MethodInfo[] GetExtensionMethods(Type type)
    {
      if (type == null)
      {
        throw new ArgumentNullException(nameof(type));
      }

      // Results follow provider registration order. Methods returned by two different providers
      // both appear. With no providers the result is an empty array.
      var methods = new List<MethodInfo>();

      foreach (var extensionTypeProvider
        in ExtensionTypeProviders)
      {
        methods.AddRange(extensionTypeProvider.GetExtensionMethods(type));
      }

      return methods.ToArray();
    }

    #endregion
  }
}
