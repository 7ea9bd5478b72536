/*
 * Generates extension source files for designer components and adds them to the project through
 * the injected project item creator. Type extensions are named after the component's runtime type.
 * When the component is a control whose target is an Express target, design metadata naming the
 * native control type and version is also built, and both metadata objects are written to JSON
 * alongside the code. Otherwise only in-memory metadata with a fresh id reaches the code
 * generator, and no JSON is written. Component extensions are named after the component's site
 * name and carry no metadata, and both paths ask the creator to open the designer.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters;
using Torrovio.RaltaRix;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.Reflection;
using RaltaRix.Design;

namespace RaltaRix.ExpressTranslators.Design.Services
{
    /// <summary>
    /// Manages extensions.
    /// </summary>
    [Service(typeof(IExtensionCreator), ServiceType.Singleton, SupportedContainers.VisualStudio | SupportedContainers.Studio)]
    public class ExtensionCreator : IExtensionCreator
    {
        /// <summary>
        /// Receives every generated file. It is supplied once through the constructor and never
        /// replaced.
        /// </summary>
        private readonly IExpressProjectItemCreator mProjectItemCreator;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionCreator" /> class.
        /// </summary>
        public ExtensionCreator(IExpressProjectItemCreator projectItemCreator)
        {
            this.mProjectItemCreator = projectItemCreator;
        }


        /// <summary>
        /// Creates the type extension for a specified component.
        /// </summary>
        public void CreateComponentTypeExtension(IComponent component)
        {
            if (component == null)
                throw new ArgumentNullException("component");
            // Both JSON strings stay null unless the Express target branch runs, and in that case
            // they are passed to the project item creator as null.
            string metadataJson = null, designMetadataJson = null;
            ExpressTranslatorMetadata metadata = null;
            ExpressTranslatorDesignMetadata designMetadata = null;
            if (component is ControlBase control && control.Target is IExpressTarget target)
            {
                designMetadata = new ExpressTranslatorDesignMetadata()
                {
                    Id = Guid.NewGuid().ToString().ToUpper(),
                    Version = "1.0.0.0",
                    Author = string.Empty
                };
                // The same native control version string fills both version arguments.
                var supportedType = new SupportedTypeInfo(target.NativeControlTypeName, target.NativeControlVersion.ToString(), target.NativeControlVersion.ToString());
                designMetadata.SupportedTypes.Add(supportedType);
                designMetadataJson = ExpressTranslatorMetadataHelper.WriteDesignMetadata(designMetadata, null);
                // Created after the supported type has been added to the design metadata it is
                // built from.
                metadata = new ExpressTranslatorMetadata(designMetadata);
                metadataJson = ExpressTranslatorMetadataHelper.WriteMetadata(metadata, null);
            }
            else
            {
                // Without an Express target there is no native type to describe, so only runtime
                // metadata is created and nothing is serialized.
                metadata = new ExpressTranslatorMetadata()
                {
                    Id = Guid.NewGuid().ToString().ToUpper(),
                    Version = "1.0.0.0",
                    Author = string.Empty
                };
            }
            var name = Reflector.GetTypeFromInstance(component, false).Name;
            var generator = new ExtensionCodeProvider();
            var sourceCode = generator.GetComponentTypeSourceCode(component, name, metadata);
            // For a type named Grid, the item is Grid plus the extension suffix, placed in the
            // extensions subdirectory. The final true asks for the designer to open.
            mProjectItemCreator.CreateProjectItem(name + ExpressTranslatorConsts.EXTENSION_FILE_SUFFIX, ExpressTranslatorConsts.EXTENSIONS_SUB_DIRECTORY, sourceCode, metadataJson, designMetadataJson, true);
        }

        /// <summary>
        /// Creates an extension for a specified component.
        /// </summary>
        /// <param name="component">The component.</param>
        public void CreateComponentExtension(IComponent component)
        {
            if (component == null)
                throw new ArgumentNullException("component");
            // Named after the component's site name rather than its type, so two instances of one
            // type produce separate files.
            var name = component.Site.Name;
            var generator = new ExtensionCodeProvider();
            var sourceCode = generator.GetComponentSourceCode(component, name);
            mProjectItemCreator.CreateProjectItem(name + ExpressTranslatorConsts.EXTENSION_FILE_SUFFIX, ExpressTranslatorConsts.EXTENSIONS_SUB_DIRECTORY, sourceCode, null, null, true);
        }

    }
}
