/*
 * Removes leftover X-ray records, called ghosts here, when a match control or a
 * TorrovioIdMatchRule is removed from the designer. Initialize subscribes to the global
 * ComponentRemoving event, and Dispose unsubscribes. The handler picks one of three actions. For a
 * web page control it deletes the page's X-ray master files. When the adapter isn't running it
 * removes the control's entry from the object identification database. When the adapter is running
 * it clears the live X-ray information. The database entry is found through the nearest web page
 * ancestor's X-ray master.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualMatchRules;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Xray;
using RaltaRix.Design;
using RaltaRix.Services;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Xray;

namespace Torrovio.Applications.Design.Services;

[Service(typeof(IXrayComponentMonitorService), ServiceType.Runtime, SupportedContainers.Designer)]
public class XrayComponentMonitorService : IXrayComponentMonitorService, IStartupInitialization, IDisposable
{
    /// <summary>
    /// Target type name that marks a control as a web page; it is compared without regard to case.
    /// </summary>
    private const string HTML_DOCUMENT_TARGET_TYPE = "VirtualHtmlDocumentTarget";

    private IHierarchyHelperService mHierarchyHelperService;
    private IGlobalComponentChangeService mGlobalComponentChangeService;
    private IComponentInfoService mComponentInfoService;
    /// <summary>
    /// Guards Dispose so that the handler is unsubscribed at most once.
    /// </summary>
    private bool mDisposing;

    public XrayComponentMonitorService(IHierarchyHelperService hierarchyHelperService, IGlobalComponentChangeService globalComponentChangeService, IComponentInfoService componentInfoService)
    {
        mHierarchyHelperService = hierarchyHelperService;
        mGlobalComponentChangeService = globalComponentChangeService;
        mComponentInfoService = componentInfoService;
    }

    public void Initialize()
    {
        // Must be called before removals can be seen; without it no ghost is ever removed.
        mGlobalComponentChangeService.ComponentRemoving += ComponentRemoving_RemoveAssociatedGhosts;
    }

    private void ComponentRemoving_RemoveAssociatedGhosts(object sender, ComponentEventArgs args)
    {
        // Components that are not match controls are treated as match rules. Any other component
        // becomes null there, and nothing happens.
        if (!(args.Component is IMatchControl matchControl))
        {
            var matchRule = args.Component as TorrovioIdMatchRule;
            RemoveGhostThroughMatchRule(matchRule);
            return;
        }
        RemoveGhostThroughControl(matchControl);
        return;
    }

    private void RemoveGhostThroughMatchRule(TorrovioIdMatchRule? torrovioIdMatchRule)
    {
        var windowsAdapter = torrovioIdMatchRule?.Control?.Adapter as IWindowsAdapter;
        var matchControl = torrovioIdMatchRule?.Control;
        // A rule acts only when its control has a Windows adapter and is an X-ray control flagged
        // to remove ghosts.
        if (windowsAdapter != null && matchControl is IXrayControl xrayControl && xrayControl.ShouldRemoveGhost)
        {
            // A stopped application can't be asked for live data, so the stored database entry is
            // removed instead.
            if (!windowsAdapter.IsRunning)
            {
                RemoveComponentFromXrayDb(matchControl);
                return;
            }
            ClearLiveComponentXrayInformation(matchControl);
        }
    }


    private void RemoveGhostThroughControl(IMatchControl matchControl)
    {
        var windowsAdapter = matchControl.Adapter as IWindowsAdapter;
        // Unlike the match rule path, this path also requires X-ray vision to be enabled on the
        // Windows adapter.
        if (windowsAdapter != null && windowsAdapter.EnableXrayVision)
        {
            if ((!(matchControl is IXrayControl xrayControl)) || (!xrayControl.ShouldRemoveGhost))
            {
                return;
            }

            // A web page control owns a whole X-ray master, so all four of its content files are
            // deleted. If no master is found, nothing else is done.
            if (matchControl.TargetType != null && matchControl.TargetType.Name.Equals(HTML_DOCUMENT_TARGET_TYPE, StringComparison.OrdinalIgnoreCase))
            {
                var masterXray = GetWebPageXrayMaster(matchControl);
                if (masterXray != null)
                {
                    masterXray.XrayContentService.DeleteContent(masterXray.ObjectIdentificationDatabaseFile);
                    masterXray.XrayContentService.DeleteContent(masterXray.TypeAttributeDictionaryFile);
                    masterXray.XrayContentService.DeleteContent(masterXray.ConfigurationFile);
                    masterXray.XrayContentService.DeleteContent(masterXray.FileName);
                    // Master names are kept as a comma-separated list on the adapter. Removing
                    // "g.s" from "g.s,h.t" leaves "h.t".
                    var masterFileName = $"{masterXray.XrayGuid}.{masterXray.XrayShortIdentifier}";
                    var xraymasters = ((IXrayHost)matchControl.Adapter).XrayMasterNames.Split(',').ToList();
                    xraymasters.Remove(masterFileName);
                    ((IXrayHost)matchControl.Adapter).XrayMasterNames = string.Join(",", xraymasters.ToArray());
                    return;
                }
            }
            else if (matchControl.MatchRules.Count > 0 && windowsAdapter.IsRunning)
            {
                if (matchControl.Target == null)
                {
                    ClearLiveComponentXrayInformation(matchControl);
                    return;
                }
            }
            else if (matchControl.MatchRules.Count > 0 && !windowsAdapter.IsRunning)
            {
                RemoveComponentFromXrayDb(matchControl);
                return;
            }
        }
    }

    /// <summary>
    /// Returns null when the control still has a target. Otherwise it walks up the parents,
    /// starting from the control itself, to the first web page control, or to null if none is
    /// found.
    /// </summary>
    private IMatchControl GetWebPageControl(IMatchControl control)
    {
        IMatchControl webPageControl = null;
        if (control.Target == null)
        {
            webPageControl = control;
            while (webPageControl != null)
            {
                if (webPageControl.TargetType != null && webPageControl.TargetType.Name.Equals(HTML_DOCUMENT_TARGET_TYPE, StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                webPageControl = webPageControl.Parent as IMatchControl;
            }

        }

        return webPageControl;
    }

    private void ClearLiveComponentXrayInformation(IMatchControl matchControl)
    {
        var webPageControl = GetWebPageControl(matchControl);
        // When the enclosing web page itself is not matched, the control's database entry is
        // removed instead of clearing the live information.
        if (webPageControl != null && webPageControl.Target == null)
        {
            RemoveComponentFromXrayDb(matchControl);
            return;
        }

        matchControl.ClearXrayInformation();
    }

    /// <summary>
    /// Looks at parents only, never at the component itself, and climbs through the hierarchy
    /// helper until a web page control is found. It returns null at the root.
    /// </summary>
    private XrayMaster GetComponentXrayMaster(IComponent component)
    {
        var parent = mHierarchyHelperService.GetParent(component);
        if (parent != null)
        {
            if (parent is IMatchControl matchControl && matchControl.TargetType != null && matchControl.TargetType.Name.Equals(HTML_DOCUMENT_TARGET_TYPE, StringComparison.OrdinalIgnoreCase))
            {
                return GetWebPageXrayMaster(parent);
            }
        }

        if (parent != null)
        {
            return GetComponentXrayMaster(parent);
        }

        return null;
    }

    private XrayMaster GetWebPageXrayMaster(IComponent webPage)
    {
        var webPageMatchControl = webPage as IMatchControl;
        // The content bridge comes from the page adapter's site, and the page's child id is the
        // key for the master; a master may be created by this call if none exists.
        var projectXrayContentBridgeService = webPageMatchControl.Adapter.Site.GetService<IProjectXrayContentBridgeService>(true);
        var componentId = mComponentInfoService.GetUniqueId(webPage).ChildId.ToString();
        return XrayMaster.OpenOrCreateByComponentId(componentId, projectXrayContentBridgeService, true, false, out _);
    }

    /// <summary>
    /// Deletes only the first database entry whose TorrovioId equals the control's
    /// MatchedTorrovioId, then writes the whole JSON back compressed. Empty content, no master or a
    /// non-match component leave the database unchanged.
    /// </summary>
    private void RemoveComponentFromXrayDb(IComponent component)
    {
        var xrayMaster = GetComponentXrayMaster(component);
        var matchControl = component as IMatchControl;
        if (xrayMaster != null && matchControl != null)
        {
            var idsfileContent = xrayMaster.XrayContentService.GetCompressedContent(xrayMaster.ObjectIdentificationDatabaseFile);
            if (!string.IsNullOrWhiteSpace(idsfileContent))
            {
                var idsfile = JObject.Parse(idsfileContent);
                // The entries are expected under a "Database" array; when it is missing, no entry
                // is found and nothing is written.
                var idxs = (JArray)idsfile["Database"];
                var idx = idxs?.FirstOrDefault(i => (int)i["TorrovioId"] == matchControl.MatchedTorrovioId);
                if (idx != null)
                {
                    idxs.Remove(idx);
                    xrayMaster.XrayContentService.SetCompressedContent(xrayMaster.ObjectIdentificationDatabaseFile, idsfile.ToString());
                }
            }
        }
    }

    /// <summary>
    /// A second call returns at once, so repeated disposal doesn't unsubscribe twice.
    /// </summary>
    public void Dispose()
    {
        if (mDisposing)
        {
            return;
        }

        mDisposing = true;
        mGlobalComponentChangeService.ComponentRemoving -= ComponentRemoving_RemoveAssociatedGhosts;
    }

}
