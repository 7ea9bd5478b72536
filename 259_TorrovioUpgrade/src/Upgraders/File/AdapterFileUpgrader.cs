/*
 * Rewrites data adapter files so that the Value attribute of every QuerySourceJson element names
 * ControlQueryConditionModel instead of AdapterQueryConditionModel. ShouldUpgrade admits only
 * files whose type for FilePath is DataAdapter. Upgrade loads the text, parses it as XML, runs the
 * replacement over the whole tree and writes the document back only when an attribute was touched.
 */
using System.Collections.Generic;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using System.Linq;
using System.Xml.Linq;
using Torrovio.Core;
using Torrovio.Core.Extensions;

namespace Torrovio.Upgrade.Upgraders.File;

/// <summary>
/// Upgrades data adapter files.
/// </summary>
[Service(typeof(IAdapterFileUpgrader))]
public class AdapterFileUpgrader : BaseFileUpgrader, IAdapterFileUpgrader
{
    #region Fields

    private readonly IFileSupportService mFileSupportService;
    private readonly IPersistenceService mPersistenceService;

    private const string QUERY_SOURCE_JSON = "QuerySourceJson";
    private const string ADAPTER_CONDITION_MODEL = "AdapterQueryConditionModel";
    private const string CONTROL_CONDITION_MODEL = "ControlQueryConditionModel";
    private const string VALUE = "Value";

    #endregion  

    #region Constructors

    /// <summary>
    /// Constructs a new file adapter upgrader.
    /// </summary>
    public AdapterFileUpgrader(
        IFileSupportService fileSupportService,
        IPersistenceService persistenceService)
    {
        mFileSupportService = fileSupportService;
        mPersistenceService = persistenceService;
    }

    #endregion

    #region Methods

    public override bool ShouldUpgrade()
    {
        var knownFileType = mFileSupportService.GetFileType(FilePath);
        if (knownFileType != KnownFileType.DataAdapter)
        {
            return false;
        }

        return true;
    }

    public override bool Upgrade(out IEnumerable<ProjectUpgradeError> errors)
    {
        string content = mPersistenceService.Load(FilePath);
        var document = new XDocument().Parse(content, false);
        XElement rootNode = document.Root;
        // Saving is skipped when no Value attribute was found, so such files stay untouched on
        // disk. A found attribute counts even if its text held no match, and that file is still
        // written back from the parsed document.
        if (UpdateQuerySourceJson(rootNode))
            mPersistenceService.Save(this.FilePath, document.ToString());

        // Always reports success with a null error list.
        errors = null;
        return true;
    }

    private bool UpdateQuerySourceJson(XElement rootNode)
    {
        var isUpdated = false;

        // Matches on local name only, so a QuerySourceJson element at any depth and in any XML
        // namespace qualifies.
        foreach (var node in rootNode.Descendants().Where(n => n.Name.LocalName == QUERY_SOURCE_JSON))
        {
            var valueAttribute = node?.Attribute(VALUE);
            if (valueAttribute != null)
            {
                // This is plain string replacement over the whole JSON text, so every occurrence
                // changes, including those inside longer names. For example,
                // "MyAdapterQueryConditionModel" becomes "MyControlQueryConditionModel".
                valueAttribute.Value = valueAttribute.Value.Replace(ADAPTER_CONDITION_MODEL, CONTROL_CONDITION_MODEL);
                isUpdated = true;
            }
        }
        return isUpdated;
    }
    #endregion
}
