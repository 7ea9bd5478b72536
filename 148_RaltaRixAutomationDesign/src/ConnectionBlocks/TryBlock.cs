/*
 * A try block that, when it is the only item selected, highlights the links reported as caught by
 * the catch blocks reachable from it, and highlights those catch blocks too. GetCaughtLinks walks
 * execution links outward, moving to the parent node of each link's target. The walk stops at any
 * TryBlock; when it reaches a CatchBlock, it records that block and merges in what
 * CatchBlock.GetCaughtLinks returns for the entering link. HighlightLinks and UnhightlightLinks
 * each rerun the same walk instead of keeping a stored result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Northwoods.Go;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class TryBlock : CustomConnectionBlock
    {
        public override Color HeaderColor
        {
            get { return mAutomationThemeService.TryCatchColor; }
        }

        /// <summary>
        /// Null when the host is not a TryHost.
        /// </summary>
        protected TryHost TryHost { get { return ConnectableHost as TryHost; } }

        /// <summary>
        /// We don't want block design component name to be shown for threaded blocks.
        /// </summary>
        protected override bool ShowDesignCompName
        {
            get { return false; }
        }

        #region Private Static Members

        /// <summary>
        /// Gets all the AutomationLinks coming from an IGoNode, ignoring anything connected to a TryBlock.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="links"></param>
        /// <param name="connectedCatches">HashSet for updating.</param>
        /// <returns></returns>
        private static void GetCaughtLinks(IGoNode node, List<AutomationLink> links, HashSet<CatchBlock> connectedCatches)
        {
            // Each walk gets a fresh processed list, which stops links already followed from being
            // revisited and so ends the recursion even when the diagram loops.
            List<AutomationLink> processedLinks = new List<AutomationLink>();
            GetCaughtLinks(node, links, processedLinks, connectedCatches);
        }

        /// <summary>
        /// Gets all the AutomationLinks coming from an IGoNode, ignoring anything connected to a TryBlock.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="links"></param>
        /// <param name="processedLinks"></param>
        /// <param name="connectedCatches">HashSet for updating.</param>
        /// <returns></returns>
        private static void GetCaughtLinks(IGoNode node, List<AutomationLink> links, List<AutomationLink> processedLinks, HashSet<CatchBlock> connectedCatches)
        {
            foreach (IGoLink iLink in node.DestinationLinks)
            {
                AutomationLink link = (AutomationLink)iLink;
                // Data links are skipped, and so are links already followed.
                if (!link.ExecutionLink || processedLinks.Contains(link))
                {
                    continue;
                }

                processedLinks.Add(link);

                // The block reached is the parent node of the link's target, and the inner cast
                // throws if that target is not a GoNode.
                GoNode connectedNode = (GoNode)((GoNode)link.ToNode).ParentNode;

                CatchBlock catchBlock = connectedNode as CatchBlock;
                // A catch block ends this branch: it is recorded and its caught links are merged
                // in, but the walk does not continue past it.
                if (catchBlock != null)
                {
                    connectedCatches.Add(catchBlock);
                    foreach (AutomationLink catchLink in CatchBlock.GetCaughtLinks(link))
                    {
                        // The Contains check keeps the list free of duplicates when several
                        // catches report the same link.
                        if (!links.Contains(catchLink))
                        {
                            links.Add(catchLink);
                        }
                    }
                }
                else if (!(connectedNode is TryBlock))
                {
                    // Nested try blocks stop the walk, so their catches are not counted for this
                    // try; any other block is walked through recursively.
                    GetCaughtLinks(connectedNode, links, processedLinks, connectedCatches);
                }
            }
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Recursively Gets all links that can be caught by a Catch block starting at block but stopping at
        /// TryBlocks.
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        public static List<AutomationLink> GetCaughtLinks(IGoNode block)
        {
            // The catch set that this walk fills is discarded, and only the links are returned.
            return GetCaughtLinks(block, new HashSet<CatchBlock>());
        }

        /// <summary>
        /// Recursively Gets all links that can be caught by a Catch block starting at block but stopping at
        /// TryBlocks.
        /// </summary>
        /// <param name="block"></param>
        /// <param name="connectedCatches">HashSet for updating.</param>
        /// <returns></returns>
        private static List<AutomationLink> GetCaughtLinks(IGoNode block, HashSet<CatchBlock> connectedCatches)
        {
            // A null block throws ArgumentNullException, and a node with no outgoing execution
            // links yields an empty list.
            if (block == null)
                throw new ArgumentNullException("block");

            List<AutomationLink> links = new List<AutomationLink>();
            GetCaughtLinks(block, links, connectedCatches);
            return links;
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Resync occurs prior to executions - it ensures the offline state of the automation.
        /// </summary>
        public override void Resync()
        {

        }

        /// <summary>
        /// Intializes this block with the specified RaltaRix.Automation.IConnectableHost and service provider.
        /// </summary>
        /// <param name="connectableHost">The RaltaRix.Automation.IConnectableHost design/runtime reference for this
        /// block.</param>
        /// <param name="serviceProvider"> </param>
        /// <param name="initialCreate">When true if a fresh object is being placed otherwise false. </param>
        public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider,
                                        bool initialCreate)
        {
            base.Initialize(connectableHost, serviceProvider, initialCreate);
            Layout();
        }

        /// <summary>
        /// Called when the block first got the selection.
        /// </summary>
        /// <param name="sel">The selected object of type <see cref="GoSelection"/></param>
        public override void OnGotSelection(GoSelection sel)
        {
            // Links are highlighted only when this block is the whole selection, while
            // OnLostSelection always clears them.
            if (sel.Count == 1)
            {
                HighlightLinks();
            }
            base.OnGotSelection(sel);
        }

        /// <summary>
        /// Called when this block lost the selection.
        /// </summary>
        /// <param name="sel">The whole selection of type <see cref="GoSelection"/></param>
        public override void OnLostSelection(GoSelection sel)
        {
            UnhightlightLinks();
            base.OnLostSelection(sel);
        }

        /// <summary>
        /// Highlights connected links and Catch blocks.
        /// </summary>
        public void HighlightLinks()
        {
            HashSet<CatchBlock> connectedCatches = new HashSet<CatchBlock>();
            foreach (AutomationLink link in GetCaughtLinks(this, connectedCatches))
            {
                // Caught links are colored red temporarily and flagged as highlighted;
                // SetLineStyle in UnhightlightLinks restores their normal style.
                link.SetTempLinkColor(Color.Red);
                link.Highlight = true;
            }

            // Each catch block reached is marked with the Child highlight role.
            foreach (CatchBlock catchBlock in connectedCatches)
                catchBlock.SetHighlight(HighlightType.Child);
        }

        /// <summary>
        /// Removes highlighting from  connected links and Catch blocks.
        /// </summary>
        public void UnhightlightLinks()
        {
            HashSet<CatchBlock> connectedCatches = new HashSet<CatchBlock>();
            foreach (AutomationLink link in GetCaughtLinks(this, connectedCatches))
            {
                link.SetLineStyle();
                link.Highlight = false;
            }

            foreach (CatchBlock catchBlock in connectedCatches)
                catchBlock.Unhighlight();
        }
        #endregion
    }
}
