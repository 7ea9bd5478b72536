/*
 * Builds an XML cache that lists the factory and translator classes found in the plug-in
 * assemblies of one directory, and reports progress as it goes. Generate scans each top-level .dll
 * and loads the candidates through a reflection-only loader. It passes attributed classes to the
 * two Serialize helpers, which append Factory or Translator elements under one shared XmlDocument.
 * The same loop keeps the highest file version among RaltaRix or Torrovio assemblies and stamps it
 * on the root as the cache version. IncludeFactory filters factories by the two feature flags, and
 * FormatTypeString gives the "FullName,AssemblyName" form used in every type attribute.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml;

using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;

using Torrovio.Core.ReflectionOnly;
using Torrovio.Exceptions;

#endregion

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Represents a class used to generate the .cache configuration file for 
    /// an implementation of Target and TargetFactory.
    /// </summary>
    internal class TargetFactoryConfigurationCacheGenerator
    {
        #region Operations
        /// <summary>
        /// Generates the cache for a list of all the factory implementations
        /// as well as a list of all the translator implementations in the
        /// plug-in directory.
        /// </summary>
        /// <param name="serviceProvider">
        /// IServiceProvider interfance
        /// </param>
        /// <param name="directory">
        /// The directory containing the factory and translator
        /// implementations.
        /// </param>
        /// <param name="path">
        /// The path to the cache (.cache) file that will be written.
        /// </param>
        /// <param name="isSiebelOpenUiEnabled">
        /// is allow siebel ui is enabled through config json
        /// </param>
        /// <param name="isElectronEnabled">
        /// is allow electron is enabled through config json
        /// </param>
        /// <param name="progress">
        /// The progress delegate that will be used to notify users of progress
        /// generating the cache file.
        /// </param>
        /// <returns>
        /// A boolean value that indicates whether or not all the relevant
        /// attributes found were valid.
        /// </returns>
        public bool Generate(
            IServiceProvider serviceProvider,
            string directory,
            string path,
            bool isSiebelOpenUiEnabled,
            bool isElectronEnabled, IProgress<TargetFactoryCacheProgress> progress)
        {
            Diagnostic.TraceVerbose(
                TraceCategory.CONFIGURATION, 
                "TargetFactoryConfigurationCache: Directory - " + directory);

            Diagnostic.TraceVerbose(
                TraceCategory.CONFIGURATION,
                "TargetFactoryConfigurationCache: Path - " + path);

            // Starts true and is only ever cleared, when a Serialize helper reports that it
            // skipped an attribute or failed on one. A single bad attribute anywhere makes the
            // whole call return false, even though the cache file is still written.
            bool valid = true;

            string name;
            var document = new XmlDocument();
            // The skeleton fixes the layout that readers of the cache expect: Cache is the root,
            // Factories holds the Factory elements and Translators holds the Translator elements.
            // The two nodes selected below are the parents that the Serialize helpers append to.
            document.LoadXml(
                "<Cache><Factories></Factories><Translators></Translators></Cache>");
            var factories = document.SelectSingleNode("//Factories");
            var translators = document.SelectSingleNode("//Translators");

            // Only the top level of the directory is searched, because no SearchOption is given.
            // Total is this count, including files that are later skipped.
            string[] assemblies = Directory.GetFiles(
                directory,
                "*.dll");

            int total = assemblies.Length;

            // Index is pre-incremented before each report, so with 3 files progress reads 1/3,
            // 2/3, 3/3. Each file is reported exactly once, whether it is skipped, loaded or
            // fails.
            int index = 0; // running count of assemblies processed.
            Diagnostic.TraceVerbose(TraceCategory.CONFIGURATION, $"TargetFactoryConfigurationCache: Total files in Directory - {total} ");
           
            // Holds the running maximum of the accepted file versions. It starts at 0.0, so a
            // directory with no qualifying assembly writes version="0.0".
            var version = new Version();

            // The loader wraps the whole loop and is disposed once every file has been scanned, so
            // no assembly loaded through it may be used after the loop.
            using (var reflectionOnlyAssemblyLoader = serviceProvider.GetService<IReflectionOnlyAssemblyLoader>(true)!)
                foreach (var assemblyFile in assemblies)
                {
                    // Name is reset for each file, so progress never carries a description or
                    // translator name over from the previous assembly.
                    name = null;
                    
                    var file = Path.GetFileName(assemblyFile);
                    
                    // Files rejected by this name check are still reported as progress, with a
                    // null name, but they are never loaded and do not affect the cache version.
                    if (!TargetFactoryConfigurationCache.IsPossibleTargetFactoryAssembly(file))
                    {
                        progress.Report(new TargetFactoryCacheProgress{
                            index = ++index, 
                            total = total,
                            file = file, 
                            name = name
                        });
                        continue;
                    }

                    // Reset for each file, so a file that fails anywhere in the try below counts
                    // as version 0.0 and cannot raise the cache version.
                    var permits = new Version();


                    try
                    {
                        var assembly = reflectionOnlyAssemblyLoader.LoadFrom(assemblyFile);

                        #region Scan assembly for any TargetFactory attributes that may be present in the assembly.

                        // An assembly can carry both marker attributes, and both scans then run on
                        // it. The translator scan at the next region does not depend on this one.
                        if (assembly != null && assembly.HasAttribute<TargetFactoryAssemblyAttribute>())
                        {
                            Diagnostic.TraceVerbose(
                                    TraceCategory.CONFIGURATION,
                                    "TargetFactoryConfigurationCache: TargetFactoryAssemblyAttribute found on " + assemblyFile);

                            IEnumerable<IReflectionOnlyType> types;

                            // If the types cannot be enumerated, the exception is published and
                            // the scan goes on with no types. The translator scan and the version
                            // step for the same file still run.
                            try
                            {
                                types = assembly.GetTypesWithAttribute<TargetFactoryAttribute>();
                            }
                            catch (Exception ex)
                            {
                                Diagnostic.PublishException(ex);
                                types = new IReflectionOnlyType[] { };
                            }

                            foreach (var attributedType in types)
                            {
                                var type = attributedType.Type;

                                // The interface is looked up by its simple name through
                                // GetInterface(string), not by Type identity, so a class qualifies
                                // if it implements an interface with that name.
                                if (type.IsClass && type.GetInterface(typeof(ITargetFactory).Name) != null)
                                {
                                    Diagnostic.TraceVerbose(
                                    TraceCategory.CONFIGURATION,
                                    "The factory type " + type.FullName + " implements ITargetFactory.");

                                    if (IncludeFactory(type, isSiebelOpenUiEnabled, isElectronEnabled))
                                    {
                                        // Attributes are read as CustomAttributeData, matched by
                                        // full type name and rebuilt with CreateAttribute. A
                                        // result that is not a TargetFactoryAttribute becomes
                                        // null; reading it then throws inside the helper's try and
                                        // is counted as invalid.
                                        var attributes = 
                                            CustomAttributeData.GetCustomAttributes(type)
                                                .Where(a => a.AttributeType.FullName == typeof(TargetFactoryAttribute).FullName)
                                                .Select(a => a.CreateAttribute() as TargetFactoryAttribute)
                                                .ToList();

                                        // Name is overwritten by each helper call, so when several
                                        // types qualify the progress report shows the value left
                                        // by the last call. That value is null if the last type's
                                        // attributes had no usable text.
                                        if (SerializeTargetFactoryAttributes(
                                            attributes,
                                            assemblyFile,
                                            type,
                                            factories!,
                                            out name))
                                        {
                                            valid = false;
                                        }
                                    }
                                }
                            }
                        }

                        #endregion

                        #region Scan assembly for any Translator attributes that may be present in the assembly.

                        if (assembly != null && assembly.HasAttribute<TranslatorAssemblyAttribute>())
                        {
                            Diagnostic.TraceVerbose(
                                    TraceCategory.CONFIGURATION,
                                    "TargetFactoryConfigurationCache: TranslatorAssemblyAttribute found on " + assemblyFile);

                            IEnumerable<IReflectionOnlyType> types;

                            try
                            {
                                types = assembly.GetTypesWithAttribute<TranslatorAttribute>();
                            }
                            catch (Exception ex)
                            {
                                Diagnostic.PublishException(ex);
                                types = new IReflectionOnlyType[] { };
                            }

                            foreach (var attributedType in types)
                            {
                                var type = attributedType.Type;
                                // Translators are only accepted from classes that implement an
                                // interface named like ITarget, using the same name-based check as
                                // for factories.
                                if (type.IsClass && type.GetInterface(typeof(ITarget).Name) != null)
                                {
                                    Diagnostic.TraceVerbose(
                                        TraceCategory.CONFIGURATION,
                                        "The factory type " + type.FullName + " implements ITarget.");

                                    var attributes = 
                                        CustomAttributeData.GetCustomAttributes(type)
                                            .Where(a => a.AttributeType.FullName == typeof(TranslatorAttribute).FullName)
                                            .Select(a => a.CreateAttribute() as TranslatorAttribute)
                                            .ToList();

                                    // The helper's true result means at least one translator
                                    // attribute was skipped, so the overall result turns false.
                                    if (SerializeTranslatorAttributes(attributes, assemblyFile, type, translators!, out name))
                                    {
                                        valid = false;
                                    }
                                }
                            }
                        }

                        #endregion

                        // get assembly version done in a "standard .net way"
                        var assemblyV = FileVersionInfo.GetVersionInfo(assemblyFile);
                        var companyName = assemblyV.CompanyName;

                        // A null company name is replaced with an empty string so the two
                        // substring checks below cannot throw and simply return false.
                        if (string.IsNullOrEmpty(companyName))
                        {
                            companyName = "";
                        }

                        //  if assembly is from RaltaRix or Torrovio
                        bool isRaltaRixOrTorrovioFile = companyName.ContainsIgnoreCase("RaltaRix") || companyName.ContainsIgnoreCase("Torrovio");

                        // Only files whose company name contains RaltaRix or Torrovio, in any case,
                        // can set the cache version. All other files count as 0.0.
                        if (isRaltaRixOrTorrovioFile)
                        {
                            // FileVersion can be null. In that case the Version constructor throws
                            // ArgumentNullException, which is an ArgumentException, so the file
                            // counts as 0.0. Other parse failures go to the outer catch, where
                            // permits also stays 0.0.
                            string fileVersion = assemblyV.FileVersion;
                            try
                            {
                                permits = new Version(fileVersion);
                            }
                            catch (ArgumentException)
                            {
                                permits = new Version();
                            }
                        }
                        else
                        {
                            permits = new Version();
                        }
                    }
                    catch
                    {
                        // Any failure in loading, scanning or reading the version ends here. The
                        // file is still reported below, and elements already appended for it
                        // before the failure stay in the document.
                        Diagnostic.TraceVerbose(
                            TraceCategory.CONFIGURATION,
                            string.Format(
                                "Could not load file ({0}) to determine if file is target " +
                                "factory assembly. If the file is not a .NET 2.0 assembly " +
                                "this is not an error.",
                            assemblyFile));
                    }

                    progress.Report(new TargetFactoryCacheProgress{
                        index = ++index, 
                        total = total,
                        file = file, 
                        name = name
                    });
                    if (permits is not null && version < permits)
                    {
                        version = permits;
                    }
                }

            Diagnostic.TraceVerbose(
                TraceCategory.CONFIGURATION,
                "Using cache version " + version.ToString());

            // The version is written only after every file has been scanned, because the maximum
            // is not known until then.
            document.DocumentElement!.SetAttribute("version", version.ToString());
            // Save writes the whole document to path and replaces any file already there.
            document.Save(path);

            return valid;
        }

        #endregion

        /// <summary>
        /// Loads one file and returns true if the assembly carries either marker attribute. Any
        /// exception, including one from a null assembly, is traced and gives false. Generate does
        /// not call this method.
        /// </summary>
        public bool IsFactoryOrTranslatorAssembly(
         IReflectionOnlyAssemblyLoader reflectionOnlyAssemblyLoader,
         string file)
        {
            try
            {
                var assembly = reflectionOnlyAssemblyLoader.LoadFrom(file);
                if (assembly.HasAttribute<TargetFactoryAssemblyAttribute>()
                    || assembly.HasAttribute<TranslatorAssemblyAttribute>())
                {
                    return true;
                }
            }
            catch (Exception)
            {
                string msg = "Could not load file(" + file + ") to determine if file is " +
                         "target factory or translator assembly.If the file is not a.NET 2.0 assembly " +
                         "this is not an error.";
                Diagnostic.TraceVerbose(TraceCategory.CONFIGURATION, msg);
            }

            return false;
        }

        #region Helpers

        /// <summary>
        /// Matching is a case-insensitive suffix test on the simple type name, without the
        /// namespace. For example, "AcmeSiebelOpenUIFactory" is excluded when the Siebel flag is
        /// false. All other factories are included.
        /// </summary>
        public static bool IncludeFactory(Type factoryType,
                                                     bool isSiebelOpenUiEnabled,
                                                     bool isElectronEnabled)
        {
            bool include = true;
            if (!isSiebelOpenUiEnabled
                   && factoryType.Name.EndsWith("SiebelOpenUIFactory", StringComparison.InvariantCultureIgnoreCase))
            {
                Diagnostic.TraceWarning(
                    TraceCategory.WINDOWS,
                    null,
                    null,
                    "TargetFactoryConfigurationCacheGenerator.IncludeFactory: " +
                    "'AllowSiebelOpenUi' in TorrovioStudioConfig.json is either not present or is set to 'false'.  " +
                    "OpenUi functionality will not be present");
                include = false;
            }

            // The include guard skips the Electron test once the Siebel test has already excluded
            // the type, so at most one warning is traced for each type.
            if (include
                && !isElectronEnabled
                && factoryType.Name.EndsWith("ElectronTargetFactory", StringComparison.InvariantCultureIgnoreCase))
            {
                Diagnostic.TraceWarning(
                    TraceCategory.WINDOWS,
                    null,
                    null,
                    "TargetFactoryConfigurationCacheGenerator.IncludeFactory: " +
                    "'AllowElectron' in TorrovioStudioConfig.json is either not present or is set to 'false'.");
                include = false;
            }

            return include;
        }

        /// <summary>
        /// Returns true if any attribute was skipped or threw, and false if all were written. Name
        /// receives the last non-empty description, even when its element was dropped because the
        /// module was missing.
        /// </summary>
        private static bool SerializeTargetFactoryAttributes(
            IEnumerable<TargetFactoryAttribute> attributes,
            string file,
            Type type,
            XmlNode parent, 
            out string? name)
        {
            name = null;
            var valid = false;
            foreach (var attribute in attributes)
            {
                try
                {
                    // The element is created first but appended only after description and module
                    // pass the checks, so a rejected attribute leaves no partial Factory element
                    // in the cache.
                    XmlElement e = parent.OwnerDocument!.CreateElement("Factory");
                    e.SetAttribute("file", Path.GetFileName(file));
                    e.SetAttribute("type", FormatTypeString(type));
                    // bool.ToString() writes "True" or "False", which bool.TryParse reads back in
                    // TargetFactoryConfigurationData.
                    e.SetAttribute("allowManualAssociation", attribute.AllowManualAssociation.ToString());
                    e.SetAttribute("invokeAfterAll", attribute.InvokeAfterAll.ToString());

                    // The required checks follow what TargetFactoryConfigurationData's navigator
                    // constructor demands: file, type, description and module must be non-blank,
                    // or that constructor throws. Version and the deployed files are optional.
                    if (attribute.Description != null && attribute.Description.Trim() != "")
                    {
                        name = attribute.Description;
                        e.SetAttribute("description", name);
                        if (attribute.Module != null && attribute.Module.Trim() != "")
                        {
                            e.SetAttribute("module", attribute.Module);
                            // The match mode enum is written by name, such as its Simple member,
                            // and the reader parses it back without regard to case.
                            e.SetAttribute("moduleMatchMode", attribute.ModuleMatchMode.ToString());
                            if (attribute.Version != null && attribute.Version.Trim() != "")
                            {
                                e.SetAttribute("version", attribute.Version);
                                e.SetAttribute(
                                    "versionMatchMode",
                                    attribute.VersionMatchMode.ToString());
                            }

                            // A null or empty DeployedFiles array writes no DeployedFiles element
                            // at all. The reader treats that as having no deployed files.
                            if (attribute.DeployedFiles != null && attribute.DeployedFiles.Length != 0)
                            {
                                XmlElement files = parent.OwnerDocument!.CreateElement("DeployedFiles");
                                e.AppendChild(files);
                                foreach (string deployedFile in attribute.DeployedFiles)
                                {
                                    XmlElement df = parent.OwnerDocument.CreateElement("File");
                                    df.InnerText = deployedFile;
                                    files.AppendChild(df);
                                }
                            }

                            parent.AppendChild(e);
                        }
                        else
                        {
                            Diagnostic.TraceVerbose(
                                TraceCategory.CONFIGURATION,
                                string.Format(
                                    "The target factory attribute for {0} does not have a valid " +
                                    "module property.",
                                    type.FullName));
                            // Marks the attribute as invalid. The caller then turns Generate's
                            // result to false, while the remaining attributes are still processed.
                            valid = true;
                        }
                    }
                    else
                    {
                        Diagnostic.TraceVerbose(
                            TraceCategory.CONFIGURATION,
                            string.Format(
                                "The target factory attribute for {0} does not have a valid " +
                                "description property.",
                                type.FullName));
                        valid = true;
                    }
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                    // An exception in one attribute only drops that attribute's element; the loop
                    // goes on with the next one.
                    valid = true;
                }
            }

            return valid;
        }

        /// <summary>
        /// Does the same job as the factory helper, but for translators. The name, the nativeType
        /// and an ITargetFactory-assignable factory are all required before the Translator element
        /// is appended. The deployed files are optional.
        /// </summary>
        private static bool SerializeTranslatorAttributes(
            IEnumerable<TranslatorAttribute> attributes,
            string file,
            Type type,
            XmlNode parent, 
            out string? name)
        {
            name = null;
            var valid = false;
            foreach (var attribute in attributes)
            {
                try
                {
                    var e = parent.OwnerDocument!.CreateElement("Translator");
                    e.SetAttribute("file", Path.GetFileName(file));
                    e.SetAttribute("type", FormatTypeString(type));

                    if (attribute.Name != null && attribute.Name.Trim() != "")
                    {
                        name = attribute.Name;
                        e.SetAttribute("name", name);
                        if (attribute.NativeType != null && attribute.NativeType.Trim() != "")
                        {
                            e.SetAttribute("nativeType", attribute.NativeType);
                            e.SetAttribute(
                                "nativeTypeMatchMode",
                                attribute.NativeTypeMatchMode.ToString());
                            // Unlike the name-based interface check in Generate, this test uses
                            // Type identity. A null Factory, or a type that does not implement
                            // ITargetFactory, rejects the attribute.
                            if (attribute.Factory != null
                                && typeof(ITargetFactory).IsAssignableFrom(attribute.Factory))
                            {
                                // The factory is written in the same "FullName,AssemblyName" form
                                // as the Factory element's type, so a translator can be matched to
                                // its factory entry by that string.
                                e.SetAttribute(
                                    "factory",
                                    FormatTypeString(attribute.Factory));
                                if (attribute.DeployedFiles != null && attribute.DeployedFiles.Length != 0)
                                {
                                    XmlElement files = parent.OwnerDocument!.CreateElement("DeployedFiles");
                                    e.AppendChild(files);
                                    foreach (string deployedFile in attribute.DeployedFiles)
                                    {
                                        XmlElement df = parent.OwnerDocument!.CreateElement("File");
                                        df.InnerText = deployedFile;
                                        files.AppendChild(df);
                                    }
                                }

                                parent.AppendChild(e);
                            }
                            else
                            {
                                Diagnostic.TraceVerbose(
                                    TraceCategory.CONFIGURATION,
                                    string.Format(
                                        "The translator attribute for {0} does not have a valid " +
                                        "factory property.",
                                        type.FullName));
                                valid = true;
                            }
                        }
                        else
                        {
                            Diagnostic.TraceVerbose(
                                TraceCategory.CONFIGURATION,
                                string.Format(
                                    "The translator attribute for {0} does not have a valid native " +
                                    "type property.",
                                    type.FullName));
                            valid = true;
                        }
                    }
                    else
                    {
                        Diagnostic.TraceVerbose(
                            TraceCategory.CONFIGURATION,
                            string.Format(
                                "The translator attribute for {0} does not have a valid name " +
                                "property.",
                                type.FullName));
                        valid = true;
                    }
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                    valid = true;
                }
            }

            return valid;
        }

        /// <summary>
        /// For example, a type A.B.MyFactory in assembly MyAdapters gives
        /// "A.B.MyFactory,MyAdapters". The form has no version or culture, and it matches the
        /// string built by TargetFactoryConfigurationData's type-based constructor.
        /// </summary>
        private static string FormatTypeString(Type type)
        {
            return string.Format("{0},{1}", type.FullName, type.Assembly.GetName().Name);
        }

        #endregion
    }
}
