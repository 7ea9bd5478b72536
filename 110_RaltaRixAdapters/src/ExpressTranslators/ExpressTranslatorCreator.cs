using System;
using System.IO;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Diagnostics;
using RaltaRix.ExpressTranslators.Design.Services;
using Torrovio.RaltaRix;

namespace RaltaRix.Adapters.ExpressTranslators
{
    /// <summary>
    /// Adds express translators to the project as UI connectors, as <see cref="ExtensionCreator"/> adds extensions.
    /// </summary>
    [Service(typeof(IExpressTranslatorCreator), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ExpressTranslatorCreator : IExpressTranslatorCreator
    {
        private readonly IExpressProjectItemCreator mProjectItemCreator;

        public ExpressTranslatorCreator(IExpressProjectItemCreator projectItemCreator)
        {
            this.mProjectItemCreator = projectItemCreator;
        }

        /// <summary>
        /// Nothing in this version asks for a new translator of a target: only the store's are added.
        /// </summary>
        public void CreateTranslator(Type controlTargetType, IExpressTarget expressTarget, TypePrototypeSlim typePrototype)
        {
            throw new NotSupportedException("Express translators are added from the store only.");
        }

        /// <summary>
        /// Adds the store's translator of the entry to the project's UI connectors under its own file name (the name the
        /// update from the store looks for): its code, and its metadata files where the store has them.
        /// </summary>
        public void CreateTranslatorFromStore(IExpressTranslatorEntry entry)
        {
            if (entry == null) throw new ArgumentNullException(nameof(entry));

            if (!File.Exists(entry.FileLocation))
            {
                Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, "Express Translator store code file is missing: " + entry.FileLocation);
                return;
            }

            mProjectItemCreator.CreateProjectItem(Path.GetFileNameWithoutExtension(entry.FileLocation), ExpressTranslatorConsts.UI_CONNECTORS_SUB_DIRECTORY,
                File.ReadAllText(entry.FileLocation), ReadIfExists(entry.FileLocation + ExpressTranslatorConsts.CODE_METADATA_EXTENSION),
                ReadIfExists(entry.FileLocation + ExpressTranslatorConsts.CODE_DESIGN_METADATA_EXTENSION), false);
        }

        private static string ReadIfExists(string file) => File.Exists(file) ? File.ReadAllText(file) : null;
    }
}
