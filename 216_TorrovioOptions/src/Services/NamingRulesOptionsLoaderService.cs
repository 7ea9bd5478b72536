using System;
using System.Linq;
using Torrovio.Design.Models;
using Torrovio.Options.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Options.Services
{
    /// <summary>
    /// The naming rules of the configuration (<see cref="NamingRules"/>) as the options page edits them.
    /// </summary>
    [Service(typeof(INamingRulesOptionsLoaderService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class NamingRulesOptionsLoaderService : INamingRulesOptionsLoaderService
    {
        private readonly IConfigurationService mConfigurationService;

        public NamingRulesOptionsLoaderService(IConfigurationService configurationService)
        {
            mConfigurationService = configurationService;
        }

        public NamingRulesOptionsModel GetModel()
        {
            if (!mConfigurationService.Load(out NamingRules namingRules) || namingRules == null)
            {
                namingRules = new NamingRules();
            }

            return new NamingRulesOptionsModel
            {
                MaxNameLength = namingRules.MaxNameLength,
                InvalidCharacters = namingRules.ReplaceStringFromInvalidString.Select(p => new InvalidCharacterModel(p.Key, p.Value)).ToList(),
                TypePrefixes = namingRules.PrefixFromTypeName.Select(p => new TypePrefixModel(p.Key, p.Value)).ToList()
            };
        }

        public bool Save(NamingRulesOptionsModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var namingRules = new NamingRules
            {
                MaxNameLength = model.MaxNameLength,
                ReplaceStringFromInvalidString = model.InvalidCharacters.ToDictionary(c => c.InvalidCharacter, c => c.Replacement),
                PrefixFromTypeName = model.TypePrefixes.ToDictionary(t => t.TypeName, t => t.Prefix)
            };

            return mConfigurationService.Save(namingRules);
        }
    }
}
