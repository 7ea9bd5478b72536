/*
 * Strips legacy log controller elements from design component files and repoints the connectable
 * members and connections that used them to the log controller service. Globals files only lose
 * the controller elements. Automation files also have each connectable method or property whose
 * instance type is the legacy controller rewritten: its names change from TurnFilePublisherOn/Off
 * to TurnLoggingOn/Off, its instance type becomes the service interface, and its instance id is
 * reset. Connections that point at that connectable are updated to match. Every file is loaded,
 * edited as XML and saved through the persistence service on its own, so a failure in one file is
 * logged and the rest still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using RaltaRix.Design;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Registered as the ILogControllerStep service; both collaborators arrive through the
    /// constructor and are only read during Run.
    /// </summary>
    [Service(typeof(ILogControllerStep))]
    public class LogControllerStep : BaseStep, ILogControllerStep
    {
        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;

        public LogControllerStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        public override string Name => "Log Controller Upgrade";

        public override string RunDescription => "Upgrades log controllers.";

        public override string OptionsFlag => "UpdateLogControllers";

        /// <summary>
        /// Handles all globals files first, then all automation files; each file has its own try
        /// block, so one bad file only clears the success flag.
        /// </summary>
        public override StepResult Run()
        {
            bool success = true;
            var files = mProjectHelper.GetDesignComponentProjectFiles();

            // Files are sorted by how their path ends; a file that matches neither extension is
            // never touched.
            var connectablesFiles = files.Where(f => f.EndsWith(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION));
            var globalsFiles = files.Where(f => f.EndsWith(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION));

            foreach (var filepath in globalsFiles)
            {
                try
                {
                    string text = mPersistenceService.Load(filepath);
                    XDocument document = new XDocument().Parse(text);
                    XElement node = document.Root;

                    // The matches are copied with ToList before removal, because removing elements
                    // while the live Descendants sequence is being enumerated would change that
                    // sequence mid-walk.
                    List<XElement> logControllers = node.Descendants()
                    .Where(n => n.Name.LocalName == "RaltaRix.Controls.LogController").ToList();
                    foreach (var logController in logControllers)
                    {
                        logController.Remove();
                    }

                    // The file is serialized and saved even when no controller was found, so every
                    // globals file is rewritten.
                    var serializedData = document.Serialize();
                    mPersistenceService.Save(filepath, serializedData);

                    LogInformation($"Updated legacy log controllers for '{filepath}'.");
                }
                catch (Exception ex)
                {
                    // Nothing was saved for this file if the exception came before Save, and the
                    // loop moves on to the next file.
                    success = false;
                    LogError($"Error while updating legacy log controllers in '{filepath}'.");
                    LogError(ex.Message);
                }
            }

            foreach (var filepath in connectablesFiles)
            {
                try
                {
                    string text = mPersistenceService.Load(filepath);
                    XDocument document = new XDocument().Parse(text);
                    XElement node = document.Root;

                    // Only the first automator in the file is used; its id forms the first half of
                    // the connection ids matched below.
                    var automator = node.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
                    string automatorId = automator?.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;

                    // Removed elements are gathered first, as in the globals loop, so removal does
                    // not disturb the enumeration.
                    List<XElement> logControllers = node.Descendants()
                    .Where(n => n.Name.LocalName == "RaltaRix.Controls.LogController").ToList();
                    foreach (var logController in logControllers)
                    {
                        logController.Remove();
                    }
                    // A connectable qualifies only when its first instance-type descendant holds
                    // exactly the legacy controller type name; other connectables in the file are
                    // left as they are.
                    var connectableMethods = node.Descendants()
                        .Where(n => 
                        {
                            if (n.Name.LocalName != DesignCompXmlConsts.CONNECTABLE_METHOD && n.Name.LocalName != DesignCompXmlConsts.CONNECTABLE_PROPERTIES)
                                return false;

                            var typeNode = n.Descendants().FirstOrDefault(cn => cn.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                            string instanceType = typeNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                            return instanceType == "RaltaRix.Controls.LogController";
                        });

                    foreach (var connectableMethod in connectableMethods)
                    {
                        // This id, joined with the automator id, is what connection nodes store to
                        // refer to this connectable.
                        string connectableId = connectableMethod.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;

                        // Component name
                        var componentNameNode = connectableMethod.Descendants().FirstOrDefault(n => n.Name == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                        XAttribute componentName = componentNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                        if (componentName != null)
                        {
                            componentName.Value = "LogController";
                        }

                        // Display name
                        var displayNameNode = connectableMethod.Descendants().FirstOrDefault(n => n.Name == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                        XAttribute displayName = displayNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                        if (displayName != null)
                        {
                            // Only the two publisher names are mapped; any other display name is
                            // kept.
                            if (displayName.Value == "TurnFilePublisherOn")
                            {
                                displayName.Value = "TurnLoggingOn";
                            }
                            else if (displayName.Value == "TurnFilePublisherOff")
                            {
                                displayName.Value = "TurnLoggingOff";
                            }
                        }

                        // Instance type
                        var instanceTypeNode = connectableMethod.Descendants().FirstOrDefault(cn => cn.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                        XAttribute instanceType = instanceTypeNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                        if (instanceType != null)
                        {
                            instanceType.Value = "Torrovio.Controls.Services.ILogControllerService";
                        }

                        // Instance ID
                        var instanceIDNode = connectableMethod.Descendants().FirstOrDefault(cn => cn.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                        XAttribute instanceId = instanceIDNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                        if (instanceId != null)
                        {
                            // The instance id is reset to the string form of
                            // ComponentIdentity.Empty whenever the node exists.
                            instanceId.Value = ComponentIdentity.Empty.ToString();
                        }

                        // Member Details
                        var memberDetailsNode = connectableMethod.Descendants().FirstOrDefault(cn => cn.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
                        XAttribute memberDetails = memberDetailsNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                        if (memberDetails != null)
                        {
                            // Member details carry the name in a ".Name() Method" form, so they
                            // are matched as whole strings rather than as bare names.
                            if (memberDetails.Value == ".TurnFilePublisherOn() Method")
                            {
                                memberDetails.Value = ".TurnLoggingOn() Method";
                            }
                            else if (memberDetails.Value == ".TurnFilePublisherOff() Method")
                            {
                                memberDetails.Value = ".TurnLoggingOff() Method";
                            }
                        }

                        // Member Name
                        var memberNameNode = connectableMethod.Descendants().FirstOrDefault(cn => cn.Name.LocalName == DesignCompXmlConsts.MEMBER_NAME_NODE);
                        XAttribute memberName = memberNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                        if (memberName != null)
                        {
                            if (memberName.Value == "TurnFilePublisherOn")
                            {
                                memberName.Value = "TurnLoggingOn";
                            }
                            else if (memberName.Value == "TurnFilePublisherOff")
                            {
                                memberName.Value = "TurnLoggingOff";
                            }
                        }

                        // Connection
                        var connectionNodes = node.Descendants().Where(n => {
                            if (n.Name.LocalName != DesignCompXmlConsts.CONNECTION_NODE)
                                return false;

                            var idNode = n.Descendants().FirstOrDefault(cn => cn.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);
                            string id = idNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                            // For example, automator "A1" and connectable "C7" match a connection
                            // whose id value is "A1\C7"; if no automator was found, the null id
                            // concatenates as empty and gives "\C7".
                            return id == automatorId + "\\" + connectableId;
                        }).ToList();

                        foreach (var connections in connectionNodes)
                        {
                            // Only the first display-name node inside the connection is renamed.
                            XAttribute connectionMemberNameNode = connections?.Descendants()
                            .FirstOrDefault(c => c.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE)
                            ?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);

                            string connectionMemberName = connectionMemberNameNode?.Value;

                            if (connectionMemberName == "TurnFilePublisherOn")
                            {
                                connectionMemberNameNode.Value = "TurnLoggingOn";
                            }
                            else if (connectionMemberName == "TurnFilePublisherOff")
                            {
                                connectionMemberNameNode.Value = "TurnLoggingOff";
                            }

                            // Connections instance type
                            var connectionInstanceTypeNode = connections?.Descendants().FirstOrDefault(cn => cn.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                            XAttribute connectionInstanceType = connectionInstanceTypeNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                            if (connectionInstanceType != null)
                            {
                                // Every matching connection gets the short interface name,
                                // whatever its previous value was.
                                connectionInstanceType.Value = "ILogControllerService";
                            }
                        }
                    }

                    var serializedData = document.Serialize();
                    mPersistenceService.Save(filepath, serializedData);

                    LogInformation($"Updated legacy log controllers for '{filepath}'.");
                }
                catch (Exception ex)
                {
                    success = false;
                    LogError($"Error while updating legacy log controllers in '{filepath}'.");
                    LogError(ex.Message);
                }
            }

            // Success requires that every file in both loops was saved without an exception.
            if (success)
                return StepResult.Success;

            return StepResult.Error;
        }
    }
}
