/*
 * Finds which execution links connect a catch block back to its try block(s), and uses that result
 * both when saving and when the block is selected. The recursive GetCaughtLinks walks backwards
 * from a node through the source links of each upstream node. It collects every link on a path
 * that reaches a TryBlock without passing through another CatchBlock, and it records each TryBlock
 * it finds. Serialize stores the IDs of those links on the CatchHost. OnGotSelection and
 * OnLostSelection recompute the same set to highlight the links and their try blocks, and later to
 * restore them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Design;
using RaltaRix.Serialization;
using System.Xml;
using Northwoods.Go;
using RaltaRix.Design;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Xml.XPath;
using RaltaRix.Utils.Extensions;
using RaltaRix.Diagnostics;
using RaltaRix.Services;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class CatchBlock : FlexFittingBlock, ICatchBlock
    {
        public override Color HeaderColor
        {
            get { return mAutomationThemeService.TryCatchColor; }
        }

        /// <summary>
        /// Access to the CatchHost for this block.
        /// </summary>
        protected CatchHost CatchHost
        {
            // Yields null when ConnectableHost is not a CatchHost.
            get { return ConnectableHost as CatchHost; }
        }

        protected override bool ShowDesignCompName
        {
            get { return false; }
        }
        /// <summary>
        /// Get a list of exception types caught in this Catch block
        /// </summary>
        public IEnumerable<IFittingBlock> GetExceptionFittings()
        {
            // A body fitting counts as an exception fitting only if its DefaultMemberInfo is a
            // property whose declared type is exactly ExceptionTypeInfo; fittings bound to fields,
            // methods or other property types are skipped.
            return from f in BodyFittings.Cast<IFittingBlock>()
                   //only select the ExceptionTypeInfo types
                   where f.DefaultMemberInfo is System.Reflection.PropertyInfo && ((System.Reflection.PropertyInfo)f.DefaultMemberInfo).PropertyType == typeof(ExceptionTypeInfo)
                   select f;
        }

        #region When a link is drawn from a Try block, the Catch is updated to know about it
        public static List<AutomationLink> GetCaughtLinks(AutomationLink link)
        {
            if (link == null)
            {
                throw new ArgumentNullException(nameof(link));
            }
            // The starting link is placed in the result first, so it is returned even when no try
            // block is reached, and a cycle that comes back to it counts as reaching a try.
            List<AutomationLink> links = new List<AutomationLink>();
            links.Add(link);
            IEnumerable<TryBlock> tryBlock;
            // The walk starts at the node that owns the link's source port, and the try blocks
            // that are found are discarded.
            GetCaughtLinks((IGoNode)link.SourcePort.ParentNode, links, out tryBlock);
            return links;
        }

        public static List<AutomationLink> GetCaughtLinks(IGoNode block, out IEnumerable<TryBlock> foundTryBlocks)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }
            List<AutomationLink> links = new List<AutomationLink>();
            GetCaughtLinks(block, links, out foundTryBlocks);
            return links;
        }

        private static void GetCaughtLinks(IGoNode node, List<AutomationLink> links, out IEnumerable<TryBlock> foundTryBlocks)
        {
            List<AutomationLink> processedLinks = new List<AutomationLink>();
            // Hash to exclude duplicate try blocks.
            HashSet<TryBlock> tryBlocks = new HashSet<TryBlock>();
            bool tryBlockFound;
            // The top-level found flag is not needed, because callers only use the collected links
            // and try blocks.
            GetCaughtLinks(node, links, processedLinks, tryBlocks, out tryBlockFound);
            foundTryBlocks = tryBlocks;
        }

        /// <summary>
        /// Seek through the source connectors of the specified node to determine which AutomationLinks belong to the parent TryBlock.
        /// 
        /// If the previous node has already been searched, make sure it is not already in the target list.
        /// </summary>
        private static void GetCaughtLinks(IGoNode node, List<AutomationLink> links, List<AutomationLink> processedLinks, HashSet<TryBlock> foundTryBlocks, out bool tryFound)
        {
            tryFound = false;
            foreach (AutomationLink automationLink in node.SourceLinks)
            {
                // Only execution links are followed; any other source link is ignored entirely.
                if (automationLink.ExecutionLink)
                {
                    // Take care of cycles. Such as a conditional link pointing back to its own block.
                    if (links.Contains(automationLink))
                    {
                        // A link that is already collected means this path joins a path that is
                        // already known to lead to a try, so the caller keeps its own link too.
                        tryFound = true;
                    }

                    // We process each link only once. 
                    // But from a diagram standpoint multiple links can have the same source.
                    // We must avoid double processing here to prevent having infinite loops 
                    // for loop cycles like conditionals, which can point to their own structures.
                    else if (!processedLinks.Contains(automationLink))
                    {
                        // Include link in the processed link list.
                        processedLinks.Add(automationLink);

                        // Protect against null references.
                        if (automationLink.FromNode == null)
                        {
                            // Each step is null-conditional, so a missing designer, document or
                            // automator gives an empty name in the message instead of an
                            // exception.
                            string automatorName = automationLink
                                                    ?.AutomationDesignerControl
                                                    ?.AutomationDocument
                                                    ?.Automator
                                                    ?.FullName;
                            string nodeName = automationLink.TargetPort?.ConnectableHost?.InstanceName;
                            string message = $"Automation: {automatorName} failed to process Try/Catch execution path from {nodeName} node.\n\n Please replace or add any missing design block members between the Try/Catch design blocks.";

                            var service = automationLink.GetService<IServiceProvider>();
                            var uiService = service?.GetService<IExtendedUIService>();
                            uiService?.ShowError(message, "Failed to Process Try/Catch Execution Path");
                            Diagnostic.TraceError(TraceCategory.AUTOMATION, message);
                            // Returning here abandons the rest of this node's source links, while
                            // tryFound keeps any value set earlier in the loop.
                            return;
                        }

                        // The link's FromNode is a port-level object, so its parent is the block
                        // that the execution came from.
                        IGoNode prevNode = (IGoNode)((GoNode)automationLink.FromNode).ParentNode;

                        // Test for TryBlock
                        TryBlock tryBlock = prevNode as TryBlock;
                        if (tryBlock != null)
                        {
                            links.Add(automationLink);
                            foundTryBlocks.Add(tryBlock);
                            tryFound = true;
                        }
                        else if (!(prevNode is CatchBlock)) // Recursively seek backwards
                        {
                            // For example, with Try→A→B→Catch, the walk from Catch recurses
                            // through B and A, reaches Try, and then adds Try→A, A→B and B→Catch
                            // in that order as the recursion unwinds.
                            bool prevTryFound;
                            GetCaughtLinks(prevNode, links, processedLinks, foundTryBlocks, out prevTryFound);
                            if (prevTryFound)
                            {
                                // A link is added only after the upstream search succeeds, so
                                // branches that never reach a try leave nothing in the list.
                                links.Add(automationLink);
                                tryFound = true;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Intentionally empty: the block has nothing to resynchronise.
        /// </summary>
        public override void Resync()
        {
        }

        public override XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
        {
            // The IDs are rebuilt from the current diagram each time before the base serialization
            // runs, so stale IDs from an earlier layout are never kept.
            CatchHost.CaughtLinkIDs.Clear();
            IEnumerable<TryBlock> tryBlocks;
            List<AutomationLink> caughtLinks = GetCaughtLinks(this, out tryBlocks);
            foreach (AutomationLink caughtLink in caughtLinks)
            {
                CatchHost.CaughtLinkIDs.Add(caughtLink.PartID);
            }
            return base.Serialize(document, name, serviceProvider);
        }

        public override void OnGotSelection(GoSelection sel)
        {
            // With a multi-block selection, no links are colored, but base selection handling
            // still runs.
            if (sel.Count == 1)
            { // Only when only one block is selected.
                IEnumerable<TryBlock> tryBlocks;
                List<AutomationLink> links = GetCaughtLinks(this, out tryBlocks);
                foreach (AutomationLink link in links)
                {
                    link.SetTempLinkColor(Color.Red);
                    link.Highlight = true;
                }

                // The try blocks are distinct because they come from a HashSet, so each one is
                // highlighted once.
                tryBlocks.ForEach(b => b.SetHighlight(HighlightType.Parent));
            }
            base.OnGotSelection(sel);
        }

        public override void OnLostSelection(GoSelection sel)
        {
            // The set is recomputed from the current diagram rather than remembered from
            // selection, and it is reset whatever the selection count is.
            IEnumerable<TryBlock> tryBlocks;
            List<AutomationLink> links = GetCaughtLinks(this, out tryBlocks);
            foreach (AutomationLink link in links)
            {
                // The line style is restored between the link's ignore-changes calls, which clears
                // the temporary red color set on selection.
                link.BeginIgnoreChanges();
                link.SetLineStyle();
                link.EndIgnoreChanges();
                link.Highlight = false;
            }
            tryBlocks.ForEach(b => b.Unhighlight());

            base.OnLostSelection(sel);
        }
    }
}
