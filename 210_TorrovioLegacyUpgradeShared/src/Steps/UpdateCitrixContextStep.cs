/*
 * Converts legacy Citrix context folders declared in solution project files into standalone Citrix
 * context documents. Run walks every project file of the solution and picks Folder elements whose
 * SolutionItemType text contains the Citrix context namespace. For each such folder it finds the
 * Citrix file whose parent directory matches the folder's Include name, and overwrites that file
 * with a default template. It then moves the folder's settings into the template's context element
 * as Value attributes, derives the connection type, drops obsolete properties, strips namespaces
 * and saves the result. The logging flags and mCitrixFile are instance fields reset or updated per
 * project file.
 */
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.LegacyUpgrade.Shared.Steps;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    public interface IUpdateCitrixContextStep : ILegacyUpgradeStep
    {
    }

    [RaltaRix.Service(typeof(IUpdateCitrixContextStep), RaltaRix.ServiceType.ApplicationService)]
    public class UpdateCitrixContextStep : BaseStep, IUpdateCitrixContextStep
    {
        public UpdateCitrixContextStep(
            IProjectHelper projectHelper,
            IPersistenceService persistenceService,
            IFileService fileService,
            IConsoleLogger logger,
            ILegacySolutionParser solutionParser)
            : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
            mFileService = fileService;
            mSolutionParser = solutionParser;
        }

        #region Base Step Method(s)

        public override string Name
        {
            get { return "Update Citrix Context."; }
        }

        public override string RunDescription
        {
            get { return "Update Citrix Context."; }
        }

        public override string OptionsFlag
        {
            get { return "UpdateCitrixContext"; }
        }

        public override StepResult Run()
        {
            bool isSuccess = true;
            // SolutionFile comes from BaseStep, and each returned project file is handled
            // independently inside its own try block.
            IEnumerable<string> projectFiles = mSolutionParser.GetProjectFiles(SolutionFile);
            foreach (string projectFile in projectFiles)
            {
                // A failure in one project file is logged and marks the step as failed, but the
                // loop goes on with the remaining project files.
                try
                {
                    // Resetting both flags makes LogMessage write its "Started" line once per
                    // project file, and lets UpgradeProcessCompleted stay silent for files where
                    // nothing was changed.
                    mIsMsgWritten = false;
                    mIsDefaultMsg = false;
                    string fileContent = mPersistenceService.Load(projectFile);
                    XElement root = new XDocument().Parse(fileContent).Root;
                    // A Folder qualifies when its first SolutionItemType descendant has text
                    // containing CITRIX_CONTEXT_NAMESPACE. A folder without that descendant yields
                    // null, and the `?? false` turns that into no match.
                    XElement[] citrixContextNodes = root.Descendants().Where(n => n.Name.LocalName == FOLDER_NODE && (n.Descendants()
                        .FirstOrDefault(f => f.Name.LocalName == "SolutionItemType")?.Value.Contains(DesignCompXmlConsts.CITRIX_CONTEXT_NAMESPACE) ?? false)).ToArray();
                    foreach (XElement node in citrixContextNodes)
                    {
                        // The Citrix file list is queried again for every matching folder and
                        // holds only paths ending in the Citrix extension constant.
                        string[] citrixFiles = mProjectHelper.GetProjectFiles().Where(f => f.EndsWith(UpgradeConsts.TORROVIO_CITRIX_EXTENSION)).ToArray();
                        foreach (string citrixFile in citrixFiles)
                        {
                            string citrixFileName = node.Attribute("Include")?.Value;
                            // The comparison is case-insensitive. A folder with Include="Login"
                            // matches a Citrix file stored in a directory named "login". A missing
                            // or empty Include makes every candidate be skipped.
                            if (string.IsNullOrEmpty(citrixFileName) || Directory.GetParent(citrixFile).Name.ToLower() != citrixFileName.ToLower())
                            {
                                continue;
                            }

                            mCitrixFile = citrixFile;
                            // The file is overwritten with the template before it is loaded, so
                            // its earlier content is always discarded and the context element
                            // starts from the template's values.
                            mFileService.WriteAllText(citrixFile, mCitrixContextDefaultXml);
                            LogMessage($"Adding citrix context default component in {citrixFile}");
                            string citrixContent = mPersistenceService.Load(citrixFile);
                            XDocument citrixDoc = new XDocument().Parse(citrixContent);
                            XElement citrixRoot = citrixDoc.Root;
                            XElement citrixContextNode = citrixRoot.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CITRIX_CONTEXT);
                            if (citrixContextNode is not null)
                            {
                                // A fresh identity is generated on every run, so running the step
                                // again assigns a new Id.
                                string citrixContextId = ComponentIdentity.Generate("CitrixContext").ToString();
                                citrixContextNode.SetAttributeValue(DesignCompXmlConsts.NAME_ATTRIBUTE, citrixFileName);
                                citrixContextNode.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, citrixContextId);
                                // The folder node still belongs to the project document, so LINQ
                                // to XML adds a copy here. The project file itself is never saved
                                // by this step.
                                citrixContextNode.Add(node);
                                LogMessage($"Adding citrix context properties having Id- '{citrixContextId}'.");
                                // AddValueAttribute must run first, because
                                // UpdateCitrixConnectionTypeValue reads the Value attributes that
                                // it creates.
                                AddValueAttribute(citrixContextNode);
                                UpdateCitrixConnectionTypeValue(citrixContextNode);
                                // This removal runs after the connection type is derived, because
                                // UseStorefrontWeb and UseWebInterface are on the removal list.
                                // Each name removes only its first matching descendant.
                                mCitrixProperties.ForEach(citrixProperty =>
                                {
                                    citrixContextNode.Descendants().FirstOrDefault(c => c.Name.LocalName == citrixProperty)?.Remove();
                                });

                                LogMessage("Removing citrix timeout section properties and web interface settings.");
                                // Namespace declarations are removed and every element is renamed
                                // to its local name, so the saved document carries no namespace
                                // prefixes.
                                citrixRoot.Descendants().Attributes().Where(x => x.IsNamespaceDeclaration).Remove();
                                citrixRoot.Descendants().ForEach(element => { element.Name = element.Name.LocalName; });
                                string citrixXmlContent = citrixDoc.Serialize();
                                mPersistenceService.Save(citrixFile, citrixXmlContent);
                                // Only the first matching Citrix file is processed per folder
                                // node.
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    isSuccess = false;
                    this.LogError(e, $"Error while updating the citrix context for '{mCitrixFile}'.");
                }

                // This runs for every project file, even after an exception, but it logs only if
                // LogMessage was called for that file.
                UpgradeProcessCompleted($"Completed updating the citrix context for '{mCitrixFile}'.");
            }

            if (!isSuccess)
            {
                return StepResult.Error;
            }

            return StepResult.Success;
        }

        #endregion

        #region Members

        private readonly IProjectHelper mProjectHelper;

        private readonly IPersistenceService mPersistenceService;

        private readonly ILegacySolutionParser mSolutionParser;

        private readonly IFileService mFileService;

        /// <summary>
        /// Set by LogMessage and read by UpgradeProcessCompleted to decide whether a completion
        /// line is written.
        /// </summary>
        private bool mIsDefaultMsg;

        /// <summary>
        /// Guards the one-time "Started" debug line per project file.
        /// </summary>
        private bool mIsMsgWritten;

        private const string FOLDER_NODE = "Folder";

        /// <summary>
        /// Names of legacy properties deleted from the converted context. It includes
        /// SolutionItemType, which removes the marker copied in from the folder.
        /// </summary>
        private readonly string[] mCitrixProperties = new[] { "VCStartupTimeout", "PingInterval", "ConnectionServerAddress", "TcpBrowserAddressMode", "HttpBrowserAddressMode", "TcpBrowserAddresses", "HttpBrowserAddresses", "TemplateFileName", "CustomJavaScriptContent", "ExternalPropertiesFilePath", "RunCustomJavaScript", "ShowNavigationUi", "UrlReload", "UrlReloadAttempts", "UrlReloadInterval", "GetPropertiesFromExternalFile", "UseWebInterface", "VerifyURL", "VerifyURLAttempts", "VerifyURLInterval", "WebInterfaceUrl", "SolutionItemType", "ProjectToLoadOnServer", "Port", "DirectConnectAddress", "ICAFileName", "UseStorefrontWeb", "UseWebInterface", "UrlIsNetScaler", "ContextType", "DismissalSpecificationList", "CitrixLogin", "CitrixPassword", "CitrixDomain" };
        /// <summary>
        /// Path of the Citrix file most recently selected, used only in log text. For a project
        /// file with no match it still holds the earlier value.
        /// </summary>
        private string mCitrixFile = string.Empty;

        #endregion

        #region Logger

        /// <summary>
        /// Every informational change message goes through here. The first call after a reset also
        /// writes a debug line naming the current Citrix file.
        /// </summary>
        public void LogMessage(string message)
        {
            mIsDefaultMsg = true;
            if (!mIsMsgWritten)
            {
                this.LogDebug($"Started updating citrix context file - {mCitrixFile}.");
                mIsMsgWritten = true;
            }

            this.LogInformation(message);
        }

        public void UpgradeProcessCompleted(string message)
        {
            if (mIsDefaultMsg)
            {
                this.LogInformation(message);
            }
        }

        #endregion

        #region Private Method(s)

        /// <summary>
        /// Turns the legacy child elements of the first Folder into `&lt;Name Value="text"/&gt;`
        /// elements, renaming five known names. For example,
        /// `&lt;RunLocal&gt;true&lt;/RunLocal&gt;` becomes `&lt;CitrixRunLocal Value="true"/&gt;`.
        /// The new elements carry only the text value, so any nested content collapses into that
        /// string.
        /// </summary>
        public void AddValueAttribute(XElement citrixContextNode)
        {
            XElement contextTypeNode = citrixContextNode.Descendants().FirstOrDefault(c => c.Name.LocalName == FOLDER_NODE);
            if (contextTypeNode == null)
            {
                return;
            }

            // The descendants are copied to an array first, because ReplaceWith changes the tree
            // during the loop.
            XElement[] descendants = contextTypeNode.Descendants().ToArray();
            foreach (XElement element in descendants)
            {
                switch (element.Name.LocalName)
                {
                    case "RunLocal":
                        element.ReplaceWith(new XElement("CitrixRunLocal", new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, element.Value)));
                        break;
                    case "ShowPasswordDialog":
                        element.ReplaceWith(new XElement("ShowCitrixPasswordDialog", new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, element.Value)));
                        break;
                    case "StorefrontWebUrl":
                        element.ReplaceWith(new XElement("StorefrontUrl", new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, element.Value)));
                        break;
                    case "TempFolderOverride":
                        element.ReplaceWith(new XElement("IcaTempFolder", new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, element.Value)));
                        break;
                    case "CitrixClientLocation":
                        element.ReplaceWith(new XElement("ClientLocation", new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, element.Value)));
                        break;
                    default:
                        // Names not listed above keep their name and only move their text into a
                        // Value attribute.
                        element.ReplaceWith(new XElement(element.Name, new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, element.Value)));
                        break;
                }
            }

            // The Folder wrapper is replaced by its converted contents, so those settings sit
            // directly under the context element.
            contextTypeNode.ReplaceWith(contextTypeNode.Descendants());
        }

        /// <summary>
        /// Sets CitrixConnectionType from the converted UseStorefrontWeb and UseWebInterface flags.
        /// bool.TryParse yields false for missing or unparsable values, so "True" counts as set
        /// while "yes" does not. When neither flag is true, the node is left untouched.
        /// </summary>
        public void UpdateCitrixConnectionTypeValue(XElement citrixContextNode)
        {
            string storefrontWebValue = citrixContextNode.Descendants().FirstOrDefault(c => c.Name.LocalName == "UseStorefrontWeb")?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            string citrixWebValue = citrixContextNode.Descendants().FirstOrDefault(c => c.Name.LocalName == "UseWebInterface")?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            bool.TryParse(storefrontWebValue, out bool isStorefrontWeb);
            bool.TryParse(citrixWebValue, out bool isCitrixWeb);
            if (!isStorefrontWeb && !isCitrixWeb)
            {
                return;
            }

            XElement citrixConnectionTypeNode = citrixContextNode.Descendants().FirstOrDefault(c => c.Name.LocalName == "CitrixConnectionType");
            if (citrixConnectionTypeNode == null)
            {
                // When the node is absent, it is created with an empty Value so the assignments
                // below have a target.
                citrixConnectionTypeNode = new XElement("CitrixConnectionType", new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, string.Empty));
                citrixContextNode.Add(citrixConnectionTypeNode);
            }

            // StorefrontWeb takes precedence. When both flags are true, WebInterface is never
            // written.
            if (isStorefrontWeb)
            {
                citrixConnectionTypeNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "StorefrontWeb");
                LogMessage("Updated 'CitrixConnectionType' property value to 'StorefrontWeb'.");
                return;
            }

            if (isCitrixWeb)
            {
                citrixConnectionTypeNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "WebInterface");
                LogMessage("Updated 'CitrixConnectionType' property value to 'WebInterface'.");
            }
        }

        #endregion

        /// <summary>
        /// Template written over each matched Citrix file. Its context Name is later replaced with
        /// the folder's Include value, and an Id is added.
        /// </summary>
        private static readonly string mCitrixContextDefaultXml = @"
			<RaltaRixDesignDocument Version=""25.1.0.1000"" Serializer=""2.0"" Culture=""en-US"">
				<ComponentInfo>
					<Type Value=""Torrovio.Citrix.CitrixContext"" />
					<Assembly Value=""Torrovio.Citrix"" />
					<Dependencies />
					<AssemblyReferences>
					<Assembly Value=""System"" />
					<Assembly Value=""RaltaRix"" />
					<Assembly Value=""Torrovio.Citrix"" />
					</AssemblyReferences>
					<DynamicAssemblyReferences />
					<FileReferences />
				</ComponentInfo>
				<Component Version=""1.0"">
					<Torrovio.Citrix.CitrixContext Name=""CitrixContext"" />
				</Component>
			</RaltaRixDesignDocument>";
    }
}
