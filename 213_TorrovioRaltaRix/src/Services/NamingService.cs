using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using Torrovio.RaltaRix.Design;

namespace Torrovio.RaltaRix.Services
{
    /// <summary>
    /// Names of components by the naming rules: a name (or the base name of a type, with the type's prefix) in its
    /// valid form; in a container, made unique by the first free number after it (Button, Button1, Button2, ...),
    /// whatever the case of the names the container holds. It is the design host's name creation service too, which names a
    /// component added to a designer without a name.
    /// </summary>
    [Service(typeof(INamingService), ServiceType.Singleton, SupportedContainers.Studio)]
    [Service(typeof(INameCreationService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class NamingService : INamingService
    {
        private readonly INamingRulesService mNamingRulesService;

        public NamingService(INamingRulesService namingRulesService)
        {
            mNamingRulesService = namingRulesService;
        }

        public string StripInvalidChars(string name)
        {
            return mNamingRulesService.StripInvalidChars(name);
        }

        public string CreateName(string name)
        {
            return mNamingRulesService.GetValidName(name);
        }

        public string CreateName(IContainer container, string baseName)
        {
            return GetUniqueName(container, mNamingRulesService.GetValidName(baseName));
        }

        public string CreateName(IContainer container, string baseName, Type dataType)
        {
            return GetUniqueName(container, dataType == null ? mNamingRulesService.GetValidName(baseName) : mNamingRulesService.GetValidName(baseName, dataType));
        }

        public string CreateName(IContainer container, Type dataType)
        {
            return GetUniqueName(container, mNamingRulesService.GetValidName(dataType ?? throw new ArgumentNullException(nameof(dataType))));
        }

        public bool IsValidName(string name)
        {
            return mNamingRulesService.IsValidName(name);
        }

        public void ValidateName(string name)
        {
            if (!IsValidName(name))
            {
                throw new ArgumentException($"'{name}' is not a valid name.", nameof(name));
            }
        }

        private static string GetUniqueName(IContainer container, string name)
        {
            var names = new HashSet<string>((container?.Components.Cast<IComponent>() ?? Enumerable.Empty<IComponent>())
                .Select(c => c.Site?.Name).Where(n => n != null), StringComparer.OrdinalIgnoreCase);
            if (!names.Contains(name))
            {
                return name;
            }

            int i = 1;
            while (names.Contains(name + i))
            {
                i++;
            }

            return name + i;
        }
    }
}
