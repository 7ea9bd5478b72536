/*
 * Checks component names for a designer container by combining two rules: the name must not
 * already be used by another component in the container, and the naming service must accept it as
 * an identifier. The container check runs first in every overload. The IsValidName overloads
 * return false on the first rule that fails, while the ValidateName overloads throw, with a
 * DuplicateNameException for a name already in use. Existing names are read from each component's
 * site, or from the component index when the site has no name.
 */
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Data;

namespace Torrovio.Studio.Plugin.RaltaRixServices
{
    /// <summary>
    /// This service allows you to control top-level details of the NameValidationService.
    /// </summary>
    [Service(typeof(INameValidationService), ServiceType.Studio, SupportedContainers.All)]
    public class NameValidationService : INameValidationService
    {
        private readonly INamingService mNamingService;
        private readonly IComponentIndexService mComponentIndexService;

        /// <summary>
        /// Constructs a <see cref="T:Torrovio.Studio.Plugin.RaltaRixServices.NameValidationService"/> instance
        /// </summary>
        public NameValidationService(INamingService namingService, IComponentIndexService componentIndexService)
        {
            mNamingService = namingService;
            mComponentIndexService = componentIndexService;
        }

        /// <summary>
        /// Determines whether the name is valid for this container (designer), allowing you to specify the service provider.
        /// Validates that the name does not already exist in the container, and that the name is a valid language identifier.
        /// </summary>
        /// <param name="serviceProvider">The service provider to use for container and name lookup.</param>
        /// <param name="container">The container to look for existing names in</param>
        /// <param name="name">The name to look for. May be null if no name is currently assigned.</param>
        public bool IsValidName(IServiceProvider serviceProvider, IContainer container, string name)
        {
            // The service provider is only checked for null; the container lookup uses the
            // container argument.
            if (serviceProvider == null) throw new ArgumentNullException("serviceProvider");
            if (container == null) throw new ArgumentNullException("container");

            // The `&&` stops early, so the naming service is not consulted for a name already used
            // in the container.
            return IsValidContainerName(container, name, false) && mNamingService.IsValidName(name);
        }

        /// <summary>
        /// Determines whether the name is valid for this container (designer).
        /// Validates that the name does not already exist in the container, and that the name is a valid language identifier.
        /// </summary>
        /// <param name="container">The container to look for existing names in</param>
        /// <param name="name">The name to look for. May be null if no name is currently assigned.</param>
        public bool IsValidName(IContainer container, string name)
        {
            if (container == null) throw new ArgumentNullException("container");

            return IsValidContainerName(container, name, false) && mNamingService.IsValidName(name);
        }

        /// <summary>
        /// Determines whether the name a valid language identifier.
        /// Use this method for checking a name outside of a container
        /// </summary>
        /// <param name="name">The name to check</param>
        /// <returns>True if the name is a valid language identifier</returns>
        public bool IsValidName(string name)
        {
            // No container is involved here, so a name used by an existing component still passes.
            return mNamingService.IsValidName(name);
        }

        /// <summary>
        /// Validates the component name.
        /// This method will throw an exception instead of returning false.
        /// </summary>
        /// <param name="container">An instance of IContainer</param>
        /// <param name="name">The name to be validated</param>
        public void ValidateName(IContainer container, string name)
        {
            if (container == null) throw new ArgumentNullException("container");

            // The boolean result is ignored; with raiseException true a duplicate throws before
            // the naming service runs.
            IsValidContainerName(container, name, true);
            mNamingService.ValidateName(name);
        }

        /// <summary>
        /// Validates the component name.
        /// This method will throw an exception instead of returning false.
        /// </summary>
        /// <param name="container">An instance of IContainer</param>
        /// <param name="name">The name to be validated</param>
        /// <param name="callback">An <see cref="T:RaltaRix.Design.ValidateNameHandler"/></param>
        public void ValidateName(IContainer container, string name, ValidateNameHandler callback)
        {
            if (container == null) throw new ArgumentNullException("container");

            // Behaves like the two-argument ValidateName; the callback argument is not used.
            IsValidContainerName(container, name, true);
            mNamingService.ValidateName(name);
        }

        /// <summary>
        /// Scans every component in the container for one whose current name equals the requested
        /// name.
        /// </summary>
        private bool IsValidContainerName(IContainer container, string name, bool raiseException)
        {
            // The container itself is skipped when it also appears among its own components.
            foreach (IComponent component in container.Components)
                if (!ReferenceEquals(component, container))
                {
                    // A site name wins when it is non-empty; otherwise the name is read from the
                    // component index by the component's unique id.
                    var originalName = component.Site != null && !string.IsNullOrEmpty(component.Site.Name)
                        ? component.Site.Name
                        : mComponentIndexService.GetName(ExtendedProperty.GetUniqueId(component));
                    // The comparison is ordinal and ignores case, so "Button1" matches "BUTTON1".
                    // Two null names also compare equal. A component being renamed to its current
                    // name also counts as a clash, since it is not excluded from the scan.
                    if (string.Compare(originalName, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (raiseException)
                            throw new DuplicateNameException($"Component named '{name}' already exists.");

                        return false;
                    }
                }

            // An empty container, or one that contains only itself, always yields true.
            return true;
        }
    }
}
