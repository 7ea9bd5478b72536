/*
 * Points every reference to one component instance at another. Each component that depends on the
 * old id is handled in one of two ways. If the index returns an Automator for it, the in-memory
 * connectable hosts are updated. Otherwise the InstanceUniqueId values in its persisted XML are
 * rewritten, and the connectable index is told about each change. All five services are checked
 * before any dependant is touched, so a missing one throws with nothing changed.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Design;
using RaltaRix.Solution;
using RaltaRix;
using System.Xml;
using System.Collections;
using Torrovio.RaltaRix;

namespace RaltaRix.Automation.Design
{
    public static class AutomationHelper
    {
        public static void ReplaceInstance(RaltaRix.Design.ComponentIdentity oldId, RaltaRix.Design.ComponentIdentity newId, IServiceProvider serviceProvider)
        {
            IConnectableIndexService connectableIndexService = serviceProvider.GetService(typeof(IConnectableIndexService)) as IConnectableIndexService;
            if(connectableIndexService == null) throw new ServiceNotAvailableException(typeof(IConnectableIndexService));

            ISolutionService solutionService = serviceProvider.GetService(typeof(ISolutionService)) as ISolutionService;
            if(solutionService == null) throw new ServiceNotAvailableException(typeof(ISolutionService));

            IDesignerShell shell = serviceProvider.GetService(typeof(IDesignerShell)) as IDesignerShell;
            if (shell == null) throw new ServiceNotAvailableException(typeof(IDesignerShell));

            IComponentIndexService componentIndexService = serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
            if(componentIndexService == null) throw new ServiceNotAvailableException(typeof(IComponentIndexService));

            IPersistenceService persist = serviceProvider.GetService(typeof(IPersistenceService)) as IPersistenceService;
            if(persist == null) throw new ServiceNotAvailableException(typeof(IPersistenceService));

            foreach (RaltaRix.Design.ComponentIdentity dependantId in connectableIndexService.GetDependantComponentIds(oldId))
            {
                // Every dependant needs a solution item, even in the Automator branch, which never
                // uses its path. A missing item throws mid-loop, and dependants processed before
                // it keep their new id.
                IDesignComponentSolutionItem item = solutionService.GetItemForDesignComponentId(dependantId);
                if (item == null)
                    throw new NullReferenceException("Could not find solution item for ID: " + dependantId);

                Automator aut = componentIndexService.GetInstance(dependantId) as Automator;
                // An Automator from the index is edited live: each connectable in it that refers
                // to oldId gets newId, and no file is written in this branch.
                if (aut != null)
                {
                    foreach(RaltaRix.Design.ComponentIdentity componentId in connectableIndexService.GetComponentConnectableIds(oldId, dependantId))
                    {
                        IConnectableHost connectableHost = (IConnectableHost)componentIndexService.GetInstance(componentId);
                        connectableHost.InstanceUniqueId = newId;
                    }
                }
                else
                {
                    // Other dependants are edited as XML: the file at the item's full path is
                    // read, changed in memory, then written back once after all matches are
                    // replaced.
                    XmlDocument doc;
                    persist.ReadXmlDocumentEx(false, item.FullPath, out doc);

                    IEnumerator en = doc.SelectNodes(string.Format("//InstanceUniqueId[@Value='{0}']", oldId)).GetEnumerator();

                    while (en.MoveNext())
                    {
                        XmlNode node = (XmlNode)en.Current;
                        node.Attributes["Value"].Value = newId.ToString();
                        // The connectable's identity joins the dependant id and the parent
                        // element's Id attribute with a backslash, so dependant A with parent Id B
                        // gives A\B.
                        connectableIndexService.OnConnectableChanged(new RaltaRix.Design.ComponentIdentity(dependantId + "\\" + node.ParentNode.Attributes["Id"].Value), oldId, newId);
                    }

                    persist.WriteXmlDocumentEx(false, item.FullPath, doc);
                }
            }
        }
    }
}
