/*
 * Block for an exception handler that shows and persists which execution links it covers. The
 * static GetCaughtLinks walks execution links downstream from a node depth first and collects
 * every link it reaches once; when it passes through an IfExceptionBlock it follows only the
 * Complete output. Serialization stores the IDs of those links on the ExceptionHost. Selection
 * highlights them in red while the block is the only item selected.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Northwoods.Go;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class IfExceptionBlock : FlexFittingBlock
    {
        #region Overrides

        public override Color HeaderColor =>
            mAutomationThemeService.TryCatchColor;

        protected ExceptionHost ExceptionHost => (ConnectableHost as ExceptionHost);

        protected override bool ShowDesignCompName
        {
            get { return false; }
        }

        [System.ComponentModel.Localizable(false)]
        public override void Resync()
        { }

        /// <summary>
        /// Rebuilds the host's caught link ID list from the current graph before the base
        /// serializes, so the saved IDs match the links as they are now.
        /// </summary>
        public override XmlElement Serialize(XmlDocument document, string name, System.IServiceProvider serviceProvider)
        {
            this.ExceptionHost.CaughtLinkIDs.Clear();
            foreach (AutomationLink link in GetCaughtLinks(this))
            {
                this.ExceptionHost.CaughtLinkIDs.Add(link.PartID);
            }

            return base.Serialize(document, name, serviceProvider);
        }

        /// <summary>
        /// Highlights only when this is the single selected item; with several items selected the
        /// links are left unchanged.
        /// </summary>
        public override void OnGotSelection(GoSelection sel)
        {
            if (sel.Count == 1)
            {
                foreach (AutomationLink link in GetCaughtLinks(this))
                {
                    link.SetTempLinkColor(Color.Red);
                    link.Highlight = true;
                }
            }
            base.OnGotSelection(sel);
        }

        /// <summary>
        /// Restores every caught link's normal line style and clears its highlight, whatever the
        /// selection count.
        /// </summary>
        public override void OnLostSelection(GoSelection sel)
        {
            foreach (AutomationLink link in GetCaughtLinks(this))
            {
                link.BeginIgnoreChanges();
                link.SetLineStyle();
                link.EndIgnoreChanges();
                link.Highlight = false;
            }
            base.OnLostSelection(sel);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Starts the result with the given link and walks from its source node, so other execution
        /// links leaving that same node are collected too. The starting link is not added twice
        /// because the walk skips links already in the list.
        /// </summary>
        public static List<AutomationLink> GetCaughtLinks(AutomationLink link)
        {
            if (link == null)
                throw new System.ArgumentNullException("link");

            var links = new List<AutomationLink>
                            {
                                link
                            };

            GetCaughtLinks((IGoNode)link.SourcePort.ParentNode, links);
            return links;
        }

        public static List<AutomationLink> GetCaughtLinks(IGoNode block)
        {
            if (block == null)
                throw new System.ArgumentNullException("block");

            var links = new List<AutomationLink>();

            GetCaughtLinks(block, links);
            return links;
        }

        private static void GetCaughtLinks(IGoNode node, List<AutomationLink> links)
        {
            var processedLinks = new List<AutomationLink>();
            GetCaughtLinks(node, links, processedLinks);
        }

        /// <summary>
        /// For a fitting, the owning connection block's outgoing links are used, and node is
        /// switched to that block so the IfExceptionBlock check applies to it. Each execution link
        /// not yet seen is recorded in processedLinks before recursing, which stops cycles between
        /// blocks from recursing forever.
        /// </summary>
        private static void GetCaughtLinks(IGoNode node, List<AutomationLink> links, List<AutomationLink> processedLinks)
        {
            IEnumerable<IGoLink> destinationLinks = node.DestinationLinks;
            FittingBlock block = node as FittingBlock;
            if (block != null)
            {
                destinationLinks = block.ConnectionBlock.DestinationLinks;
            }
            foreach (IGoLink iLink in destinationLinks)
            {
                AutomationLink link = (AutomationLink)iLink;

                if (!link.ExecutionLink)
                {
                    continue;
                }

                FittingBlock fittingBlock = node as FittingBlock;
                if (fittingBlock != null)
                {
                    node = fittingBlock.ConnectionBlock;
                }

                //If we are dealing with an If Exception Block we need to also check if we are in the Complete execution path of the block
                if (!(node is IfExceptionBlock) || link.FromConnectionPort.MemberName.EqualsIgnoreCase("Complete"))
                {
                    if (!links.Contains(link) && !processedLinks.Contains(link))
                    {
                        //We need to avoid call recursion with linked automations.
                        processedLinks.Add(link);

                        GoNode destinationBlock = (GoNode) link.ToNode;

                        links.Add(link);

                        GetCaughtLinks(destinationBlock, links, processedLinks);
                    }
                }
            }
        }
        #endregion
    }
}
