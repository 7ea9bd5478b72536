/*
 * Marks the Password property of Excel connector components in automation files as sensitive data.
 * Run takes the design-component project files with the automation extension and loads each one as
 * XML. It selects the ConnectableProperties nodes whose InstanceType value equals the Excel
 * connector namespace. When a node's member prototype describes a member named Password of type
 * Property, its type-name element is set to the sensitive-data type. Every selected file is then
 * serialized and saved, whether or not anything changed.
 */
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.LegacyUpgrade.Shared.Steps;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    public interface IUpdateComponentPropertiesStep : ILegacyUpgradeStep
    {
    }

    [RaltaRix.Service(typeof(IUpdateComponentPropertiesStep), RaltaRix.ServiceType.ApplicationService)]
    public class UpdateComponentPropertiesStep : BaseStep, IUpdateComponentPropertiesStep
    {
        public UpdateComponentPropertiesStep(
            IProjectHelper projectHelper,
            IPersistenceService persistenceService,
            IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        #region Base Step Method(s)

        public override string Name
        {
            get { return "Update component properties."; }
        }

        public override string RunDescription
        {
            get { return "Update component properties inside automation files."; }
        }

        public override string OptionsFlag
        {
            get { return "UpdateComponentProperties"; }
        }

        /// <summary>
        /// A single try block surrounds the whole loop, so an exception in one file stops
        /// processing of all later files and makes the step return Error.
        /// </summary>
        public override StepResult Run()
        {
            bool isSuccess = true;
            try
            {
                // The extension check ignores case, so ".XRAY" and ".xray" style variants of the
                // automation extension both qualify.
                System.Collections.Generic.IEnumerable<string> automationFiles = mProjectHelper.GetDesignComponentProjectFiles().Where(f => System.IO.Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase));
                foreach (string file in automationFiles)
                {
                    // The flags are reset per file so the "Started" debug line is written once for
                    // each file that gets a change.
                    mIsMsgWritten = false;
                    mIsDefaultMsg = false;
                    mProjectFile = file;
                    string fileContent = mPersistenceService.Load(file);
                    XDocument doc = new XDocument().Parse(fileContent);
                    XElement root = doc.Root;
                    // A node qualifies only when its first INSTANCE_TYPE_NODE descendant has a
                    // Value exactly equal to the Excel connector namespace. A missing node or
                    // attribute yields null and fails the comparison.
                    XElement[] connectablePropertiesNodes = root.Descendants().Where(n =>
                        n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES &&
                        (n.Descendants().FirstOrDefault(i => i.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE)
                        ?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value == DesignCompXmlConsts.EXCEL_CONNECTOR_NAMESPACE)).ToArray();
                    foreach (var connectableNode in connectablePropertiesNodes)
                    {
                        XElement memberPrototype = connectableNode.Descendants()
                                .FirstOrDefault(i => i.Name.LocalName == DesignCompXmlConsts.MEMBER_PROTOTYPE);
                        XElement member = memberPrototype?.Descendants().FirstOrDefault(i => i.Name.LocalName == DesignCompXmlConsts.MEMBER_NAME_NODE);
                        XElement typeName = memberPrototype?.Descendants().FirstOrDefault(i => i.Name.LocalName == DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE);
                        XElement memberType = memberPrototype?.Descendants().FirstOrDefault(i => i.Name.LocalName == DesignCompXmlConsts.MEMBER_TYPE_NODE);
                        string componentName = connectableNode.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                        // All three prototype elements must exist; a node missing any of them is
                        // left unchanged.
                        if (member != null && typeName != null && memberType != null)
                        {
                            string componentMemberValue = member.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                            string componentMemberTypeValue = memberType.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                            // Both values must be exactly "Password" and "Property"
                            // (case-sensitive) for the type name to be rewritten. The empty checks
                            // only repeat what the equality tests already reject.
                            if (string.IsNullOrEmpty(componentMemberValue) || string.IsNullOrEmpty(componentMemberTypeValue) || componentMemberValue != "Password" || componentMemberTypeValue != "Property")
                            {
                                continue;
                            }

                            string componentMemberNewValue = "Torrovio.RaltaRix.SensitiveData";
                            typeName.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, componentMemberNewValue);
                            LogMessage($"Updated excel connector component - '{componentName}', password property value as '{componentMemberNewValue}'.");
                        }
                    }

                    // The document is saved even when no node was rewritten.
                    string content = doc.Serialize();
                    mPersistenceService.Save(mProjectFile, content);
                }
            }
            catch (Exception e)
            {
                isSuccess = false;
                this.LogError(e, $"Error while updating component properties for '{mProjectFile}' inside automation files.");
            }

            // This is called once after the loop, even after an error, and names only the last
            // file reached. It logs only if a change was logged in that last file, because the
            // flag is reset per file.
            UpgradeProcessCompleted($"Updated component properties value for '{mProjectFile}' Xray files");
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

        private bool mIsDefaultMsg;

        private bool mIsMsgWritten;

        /// <summary>
        /// Path of the file currently being processed, kept for log and error messages after the
        /// loop.
        /// </summary>
        private string mProjectFile = string.Empty;

        #endregion

        #region Logger

        /// <summary>
        /// The first call after a per-file reset also writes a debug line naming the current file,
        /// and every call marks that a completion message is due.
        /// </summary>
        public void LogMessage(string message)
        {
            mIsDefaultMsg = true;
            if (!mIsMsgWritten)
            {
                this.LogDebug($"Started updating component properties for '{mProjectFile}' inside automation files");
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
    }
}
