/*
 * Declares the contract for a globals upgrade step, built on ILegacyUpgradeStep, that works on the
 * project through XML elements and lists of file paths. ProcessFolders, ProcessGlobals and
 * ProcessGlobalsInAutomation all take the globals root node and the items node by ref. A caller
 * can therefore thread the same two elements through these calls, and an implementation may
 * replace either element. The Replace* and Update* methods take file lists and return nothing, so
 * their results show up only as side effects.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Torrovio.LegacyUpgrade.Shared.Models;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Defines the contract for upgrade steps that process global components, artifacts, and related file structures.
    /// </summary>
    /// <remarks>Implementations of this interface are responsible for migrating global settings and resources
    /// according to a version-specific upgrade procedure. The interface provides properties for tracking replaced
    /// identifiers and methods for renaming files, folders, and updating content references in legacy project
    /// structures. Thread safety and idempotency are not guaranteed unless specified by the implementing class.</remarks>
    public interface IBaseGlobalsStep : ILegacyUpgradeStep
    {
        /// <summary>
        /// Only the property reference is get-only; any caller can still add to or change the
        /// dictionary's entries.
        /// </summary>
        Dictionary<string, string> ReplaceIDs { get; }
        string GlobalsId { get; set; }

        /// <summary>
        /// Both nodes are passed by ref, so if an implementation assigns a new element, the
        /// caller's variable sees it.
        /// </summary>
        void ProcessFolders(string parentFolderName, string projectFolder, ref XElement globalsRootNode, ref XElement itemsNode);
        IList<string> GetGlobalAutomations(IList<string> automationFiles);
        XElement CreateGlobalContainerFolder(string name, string id);
        void ProcessAssemblyNodes(ref XElement globalsRoot, XElement componentInfoNode);
        string GetValidName(string folderName);
        bool IsValidChar(char ch);
        void UpdateTypeOfXmlDocument(XElement containerNode);
        void UpdateDynamicInfoComponent(XElement node);
        void UpdatePdfConnector(XElement containerNode, string globalsId, string nodeName);
        void UpdateGlobalContainerId(XElement containerNode, string globalsId, string nodeName, string elementName);
        /// <summary>
        /// Returns a bool, unlike ProcessFolders and ProcessGlobalsInAutomation, which take the
        /// same ref nodes but return nothing.
        /// </summary>
        bool ProcessGlobals(string parentFolderName, IList<string> globalsFiles, ref XElement globalsRootNode, ref XElement itemsNode);
        void ProcessGlobalsInAutomation(string parentFolderName, IList<string> automationFiles, ref XElement globalsRootNode, ref XElement itemsNode);
        /// <summary>
        /// Takes a concrete List, while ReplaceIdsInConfigurations accepts any IList.
        /// </summary>
        void ReplaceIdsInAutomation(List<string> automationFiles);
        void ReplaceIdsInConfigurations(IList<string> configurationFiles);
        void ReplaceIdsInWinform(List<string> winformFiles);
        bool IsNonGlobalComponentType(XElement automationItem, string itemId);
        void UpdateScriptFiles(List<string> scriptsFiles);
    }
}
