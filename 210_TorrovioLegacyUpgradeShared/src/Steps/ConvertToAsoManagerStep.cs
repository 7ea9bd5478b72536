/*
 * Rewrites design component XML so that references to the AsoManager block point at the
 * AsoManagerService instead. Run loads each design component project file through the persistence
 * service and parses it. Automation files go through a fixed sequence of passes: connectable
 * methods, connectable properties, deprecated "This" properties, connection blocks, then removal
 * of AsoManager blocks. Globals files only have AsoManager blocks removed from their first
 * component node. The first three passes fill an ID list and an ID-to-member dictionary that the
 * connection pass consumes, so their order matters, and per-file fields make start and completion
 * messages appear only for files where some change was logged.
 */
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps;

/// <summary>
/// Step selected by the "UpdateAsoManager" option flag; it keeps per-file logging state in fields,
/// so a single instance processes files strictly one after another.
/// </summary>
[Service(typeof(IConvertToAsoManagerStep))]
public class ConvertToAsoManagerStep : BaseStep, IConvertToAsoManagerStep, IProjectUpgradeLogger
{
    private readonly IProjectHelper mProjectHelper;
    private readonly IPersistenceService mPersistenceService;

    /// <summary>
    /// Per-file state that Run resets before each file; mProjectFile only feeds the start message
    /// written by LogMessage.
    /// </summary>
    private string mProjectFile = string.Empty;
    /// <summary>
    /// Set by any LogMessage call; UpgradeProcessCompleted logs the completion line only when this
    /// is true.
    /// </summary>
    private bool mIsDefaultMsg;
    private bool mIsMsgWritten;
    private const string ASO_MANAGER_SERVICE = @"RaltaRix.ApplicationFramework.AssistedSignOn.IAsoManagerService";
    /// <summary>
    /// Used both as an InstanceTypeName attribute value to match and as an element local name to
    /// remove.
    /// </summary>
    private const string ASO_MANAGER_BLOCK = @"RaltaRix.ApplicationFramework.AssistedSignOn.AsoManager";
    private const string INSTANCE_NAME = @"IAsoManagerService";
    private const string LEGACY_ASO_MANAGER_SERVICE = @"Torrovio.Controls.Services.ILegacyAsoManagerService";
    /// <summary>
    /// Matched exactly against a member name in UpdateConnectableProperties, but as a substring of
    /// member details in DeprecatedThisPropertiesBlock; it also marks dictionary entries whose
    /// connections must be deprecated.
    /// </summary>
    private const string THIS_DEPRECATED_PROPERTIES = @"This";

    public ConvertToAsoManagerStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
    {
        mProjectHelper = projectHelper;
        mPersistenceService = persistenceService;
    }

    public override string Name => "Convert ASO Manager to AsoManagerService.";
    public override string RunDescription =>
        $"Convert to ASO Manager to AsoManagerService of design component files.";
    public override string OptionsFlag => "UpdateAsoManager";

    /// <summary>
    /// Returns Error if any file threw, yet keeps processing the remaining files; a file that
    /// throws is never saved because Save comes after every edit.
    /// </summary>
    public override StepResult Run()
    {
        var designComponentFiles = mProjectHelper.GetDesignComponentProjectFiles();

        bool result = true;
        foreach (var projectFile in designComponentFiles)
        {
            try
            {
                // Reset before loading so a previous file's log state cannot make this file print
                // a completion line.
                mIsMsgWritten = false;
                mIsDefaultMsg = false;
                mProjectFile = projectFile;
                var input = mPersistenceService.Load(projectFile);
                XDocument xDoc = new XDocument().Parse(input);
                var rootXElement = xDoc.Root;

                // The two extension checks are independent; a file matching neither is still
                // parsed, serialized and saved without edits.
                if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    // Method IDs and property ID-to-member entries gathered by the first three
                    // passes, used by UpdateConnectionBlock to find the connections that reference
                    // rewritten blocks.
                    var instanceUniqueIds = new List<string>();
                    var connectablePropertiesIds = new Dictionary<string, string>();

                    UpdateConnectableMethod(rootXElement, instanceUniqueIds);
                    // Because this pass rewrites matching blocks' InstanceTypeName to the service
                    // type, which does not contain the AsoManager block name,
                    // DeprecatedThisPropertiesBlock cannot match those blocks again and add a
                    // duplicate key.
                    UpdateConnectableProperties(rootXElement,connectablePropertiesIds);
                    DeprecatedThisPropertiesBlock(rootXElement, connectablePropertiesIds);
                    UpdateConnectionBlock(rootXElement, instanceUniqueIds, connectablePropertiesIds);
                    // Runs after the connection pass, so every rewrite that refers to the block is
                    // done before the block itself is removed.
                    RemoveAsoManagerBlock(rootXElement,projectFile);
                }

                if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    RemoveAsoManagerFromGlobals(rootXElement, projectFile);
                }

                var output = xDoc.Serialize();
                mPersistenceService.Save(projectFile, output);
            }
            catch (Exception ex)
            {
                result = false;
                this.LogError(ex, $"Error while Converting AsoManager to  AsoManagerService for '{projectFile}'.");
            }

            // Called after the catch as well, so a file that failed after logging a change still
            // reports completion.
            UpgradeProcessCompleted($"Completed Converting AsoManager to AsoManagerService for '{projectFile}'");
        }

        return result ? StepResult.Success : StepResult.Error;
    }

    /// <summary>
    /// The first call for a file writes a debug line naming the file; every call then logs the
    /// message at information level.
    /// </summary>
    public void LogMessage(string message)
    {
        mIsDefaultMsg = true;
        if (!mIsMsgWritten)
        {
            this.LogDebug($"Started Converting AsoManager to AsoManagerService for '{mProjectFile}'");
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

    /// <summary>
    /// Handles ConnectableProperties elements whose InstanceTypeName value equals the AsoManager
    /// block name exactly. Each is repointed to the service: InstanceUniqueId becomes "EMPTY",
    /// ComponentName becomes the service instance name, and its ID is recorded with its member
    /// name. Each child lookup takes the first matching descendant at any depth.
    /// </summary>
    private void UpdateConnectableProperties(XContainer rootNode, Dictionary<string, string> connectablePropertiesCollection)
    {
        var connectablePropertiesBlock = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToArray();
        foreach (var block in connectablePropertiesBlock)
        {
            var instanceTypeName = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
            var instanceTypeNameValue = instanceTypeName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            // A constant pattern, so a missing attribute (null) or any different spelling or case
            // skips the block.
            if (instanceTypeNameValue is not ASO_MANAGER_BLOCK)  continue;
            
            var id = block.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value; 
            var componentName = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
            var instanceUniqueId = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
            var memberName = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_NAME_NODE);
            var memberNameValue = memberName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            // Blocks with an empty member name are left untouched, and "This" members are left for
            // DeprecatedThisPropertiesBlock.
            if (string.IsNullOrEmpty(memberNameValue) || memberNameValue == THIS_DEPRECATED_PROPERTIES) continue;
            
            // A block without an ID is still rewritten but not recorded, so connections pointing
            // at it are not updated.
            if (id != null)
            {
                connectablePropertiesCollection.Add(id, memberNameValue);
            }

            // SetAttributeValue creates the value attribute if it is absent; nothing happens when
            // the element itself is missing.
            instanceUniqueId?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, @"EMPTY");
            componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
            LogMessage($"Updating ComponentName for '{memberNameValue}()' ConnectableProperties block to '{INSTANCE_NAME}' and InstanceUniqueId to 'EMPTY'");
            instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, ASO_MANAGER_SERVICE);
            LogMessage($"Updating InstanceTypeName for '{memberNameValue}()' ConnectableProperties block to {ASO_MANAGER_SERVICE}");
        }
    }
    
    /// <summary>
    /// Uses substring matches on both InstanceTypeName and MemberDetails, unlike the exact checks
    /// of the other passes. A matching block's ID is recorded under its original value with the
    /// "This" marker, then renamed by swapping the ConnectableProperties segment for the Deprecated
    /// segment. Blocks without an ID are neither recorded nor renamed.
    /// </summary>
    private void DeprecatedThisPropertiesBlock(XElement rootNode, Dictionary<string, string> connectablePropertiesCollection)
    {
        var connectablePropertiesBlock = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToArray();
        foreach (var block in connectablePropertiesBlock)
        {
            var instanceTypeName = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
            var instanceTypeNameValue = instanceTypeName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            var memberDetails = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
            var memberDetailsValue = memberDetails?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            
            if(instanceTypeNameValue == null || memberDetailsValue == null || !instanceTypeNameValue.Contains(ASO_MANAGER_BLOCK)
                || !memberDetailsValue.Contains(THIS_DEPRECATED_PROPERTIES)) continue;
            
            var id = block.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
            if (id != null)
            {
                connectablePropertiesCollection.Add(id, THIS_DEPRECATED_PROPERTIES);
            
                var deprecatedId = id.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                block?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, deprecatedId);
                LogMessage("'This properties' ConnectableProperties Block is Deprecated");
            }
        }
    }

    /// <summary>
    /// Only connections under the first Automator element are visited; with no Automator the file's
    /// connections stay untouched. A connection's ConnectableUniqueId is matched by substring
    /// against the recorded IDs.
    /// </summary>
    private void UpdateConnectionBlock(XContainer rootNode, List<string> connectableMethodCollection, Dictionary<string, string> connectablePropertiesCollection)
    {
        var blockNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
        if (blockNode == null) return;
        
        var connectionBlocks = blockNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE).ToArray();
        foreach (var block in connectionBlocks)
        {
            var connectableUniqueId = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);
            if (connectableUniqueId == null) continue;
            
            var connectableUniqueIdValue = connectableUniqueId.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            if (string.IsNullOrEmpty(connectableUniqueIdValue)) continue;

            var displayName = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
            var displayNameValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                
            // The method check comes first, so a value containing both segments is treated only as
            // a method connection.
            if (connectableUniqueIdValue.Contains(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE))
            {
                // Stops at the first recorded method ID contained in the value, so each method
                // connection is changed once.
                foreach (var id in connectableMethodCollection)
                {
                    if (!connectableUniqueIdValue.Contains(id)) continue;
                    
                    var instanceName = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                    // Matches the display name that UpdateConnectableMethod deprecates, so the
                    // connection's reference is renamed the same way as the method block's ID.
                    if (displayNameValue == "ResetState")
                    {
                        SetDeprecationConnectionBlock(displayNameValue, connectableUniqueIdValue, connectableUniqueId);
                    }
                    else
                    {
                        LogMessage($"Updating Instance Name for '{displayNameValue}()' ConnectionBlock");
                        instanceName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
                    }
                    
                    break;
                }
            }
            else if (connectableUniqueIdValue.Contains(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE))
            {
                // Has no break, so every recorded key contained in the value is applied; an ID
                // that is a substring of another ID matches both.
                foreach (var keyValue in connectablePropertiesCollection)
                {
                    if (!connectableUniqueIdValue.Contains(keyValue.Key)) continue;
                    
                    if (keyValue.Value == THIS_DEPRECATED_PROPERTIES)
                    {
                        // Example: a reference containing the ConnectableProperties segment gets
                        // that segment swapped for the Deprecated segment, matching the rename
                        // applied to the "This" block's own ID.
                        var newValue = connectableUniqueIdValue.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                        connectableUniqueId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, newValue);
                        LogMessage("'This' ConnectionBlock is Deprecated");
                    }
                    else
                    {
                        var instanceName = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                        instanceName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
                        if (instanceName != null)
                        {
                            LogMessage($"Updating Instance Name for '{keyValue.Value}' ConnectionBlock to '{instanceName}'");
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Removes elements whose local name is the AsoManager block name, searching only under the
    /// first Component element.
    /// </summary>
    private void RemoveAsoManagerFromGlobals(XElement rootNode, string projectFile)
    {
        var blockNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
        // Materialized with ToArray so removing elements does not disturb the enumeration that
        // found them.
        var asoManagerBlock = blockNode?.Descendants().Where(n => n.Name.LocalName == ASO_MANAGER_BLOCK).ToArray();
        var isAsoManagerBlockExist = asoManagerBlock?.Any();
        // Comparing with true covers both a null result (no Component element) and an empty match.
        if (isAsoManagerBlockExist != true) return;

        foreach (var block in asoManagerBlock)
        {
            var name = block.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
            LogMessage($"Removing AsoManager block - '{name}' from '{projectFile}'");
            block.Remove();
        }
    }

    /// <summary>
    /// Swaps the ConnectableMethod segment in the connection's reference for the Deprecated
    /// segment, mirroring SetDeprecatedConnectableMethod so both sides keep the same renamed ID.
    /// </summary>
    private void SetDeprecationConnectionBlock(string? displayNameValue, string uniqueId, XElement connectableUniqueId)
    {
        LogMessage($"'{displayNameValue}()' ConnectionBlock is Deprecated");
        var deprecatedId = uniqueId.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
        connectableUniqueId.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, deprecatedId);
    }

    /// <summary>
    /// Handles ConnectableMethod elements whose InstanceTypeName equals the AsoManager block name
    /// exactly and whose DisplayName is not empty. "ResetState" methods are deprecated, all others
    /// are repointed, and both record their ID for UpdateConnectionBlock.
    /// </summary>
    private void UpdateConnectableMethod(XContainer rootNode, List<string> connectableMethodCollection)
    {
        var connectableMethodBlock = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD).ToArray();
        foreach (var block in connectableMethodBlock)
        {
            var instanceTypeName = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
            var instanceTypeNameValue = instanceTypeName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            if (instanceTypeNameValue is not ASO_MANAGER_BLOCK)  continue;
                
            var id = block.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                    
            var componentName = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
            var instanceUniqueId = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
            var displayName = block.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
            var displayNameValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            if (string.IsNullOrEmpty(displayNameValue)) continue;
            
            if (displayNameValue == "ResetState")
            {
                SetDeprecatedConnectableMethod(connectableMethodCollection, id, block, displayNameValue);
            }
            else
            {
                UpdateConnectableMethodBlock(connectableMethodCollection, id, instanceUniqueId, displayNameValue, componentName, instanceTypeName);
            }
        }
    }

    /// <summary>
    /// Records the method ID, blanks InstanceUniqueId to "EMPTY" and sets ComponentName to the
    /// service instance name, logging each change only when the element exists.
    /// </summary>
    private void UpdateConnectableMethodBlock(List<string> connectableMethodCollection, string? connectableMethodId,
        XElement? instanceUniqueId, string displayNameValue, XElement? componentName, XElement? instanceTypeName)
    {
        if (connectableMethodId != null)
        {
            connectableMethodCollection.Add(connectableMethodId);
        }
                
        instanceUniqueId?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, @"EMPTY");
        if (instanceUniqueId != null)
        {
            LogMessage($"Updating InstanceUniqueId  to 'EMPTY' for '{displayNameValue}()' Connectable Method block");
        }
                
        componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, INSTANCE_NAME);
        if (componentName != null)
        {
            LogMessage($"Updating ComponentName for '{displayNameValue}()' Connectable Method block to '{INSTANCE_NAME}' ");
        }

        // Enum.IsDefined with a string compares against member names exactly and case-sensitively;
        // "SetPassword" selects the legacy service type, while any name not in the enum selects
        // the AsoManager service type.
        if (Enum.IsDefined(typeof(LegacyAsoManagerService), displayNameValue))
        {
            instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, LEGACY_ASO_MANAGER_SERVICE);
            if (instanceTypeName != null)
            {
                LogMessage($"Updating InstanceTypeName for '{displayNameValue}()' ConnectableMethod block to {LEGACY_ASO_MANAGER_SERVICE}");
            }
        }
        else
        {
            instanceTypeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, ASO_MANAGER_SERVICE);
            if (instanceTypeName != null)
            {
                LogMessage($"Updating InstanceTypeName for '{displayNameValue}()' ConnectableMethod block to {ASO_MANAGER_SERVICE}");
            }
        }
    }

    /// <summary>
    /// Renames the method block's ID from the ConnectableMethod segment to the Deprecated segment
    /// but records the original ID, so UpdateConnectionBlock can still find the connections that
    /// reference it.
    /// </summary>
    private void SetDeprecatedConnectableMethod(List<string> connectableMethodCollection, string? connectableMethodId, XElement connectableMethod, string? displayNameValue)
    {
        var deprecatedId = connectableMethodId?.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
        connectableMethod?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, deprecatedId);
        if (connectableMethodId != null)
        {
            connectableMethodCollection.Add(connectableMethodId);
        }
        LogMessage($"'{displayNameValue}()' ConnectableProperties is Deprecated");
    }

    /// <summary>
    /// Unlike RemoveAsoManagerFromGlobals, this searches the whole document; the array is built
    /// before any removal so iteration is not disturbed.
    /// </summary>
    private void RemoveAsoManagerBlock(XElement rootNode, string projectFile)
    {
        var asoManagerBlock = rootNode.Descendants().Where(n => n.Name.LocalName == ASO_MANAGER_BLOCK).ToArray();
        var isAsoManagerBlockExist = asoManagerBlock.Any();
        if (isAsoManagerBlockExist == false) return;

        foreach (var block in asoManagerBlock)
        {
            var name = block.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
            LogMessage($"Removing AsoManager block - '{name}' from '{projectFile}'");
            block.Remove();
        }
    }
    
    /// <summary>
    /// Display names listed here are the methods repointed to the legacy service type rather than
    /// to the AsoManager service.
    /// </summary>
    public enum LegacyAsoManagerService
    {
        AddApplication,
        ClearPasswords,
        RemoveApplication,
        SaveAsoFile,
        SetCredentials,
        SetDomain,
        SetUserName,
        SetPassword,
    }
}
