/*
 * Keeps the keyed contexts of connection blocks current as links on the canvas change. The
 * constructor subscribes to the connection service's connect, disconnect and link-port-changed
 * events. Each handler checks whether the change touches an execution input, or a data output of a
 * block that runs without an execution input, and if so calls the public UpdateKeysDownstream from
 * that node. That entry point first gathers the keys already arriving from upstream, then walks
 * forward along execution links, giving each block the keys collected so far and adding its own
 * before going on. Label and jump blocks are treated as joined, and Dispose unhooks the event
 * handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using RaltaRix;

using Northwoods.Go;

using RaltaRix.Automation.Design;
using RaltaRix.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// Controls the process of adding and removing keys from downstream blocks each time the structure of the links on the canvas changes.
	/// </summary>
	/// <see cref="ConnectionBlock.UpdateUpstreamKeys"/>
	public class BlockKeyController : IDisposable
	{
		#region Members
		/// <summary>
		/// Resolved in the constructor; its events drive every update, and it is set to null once
		/// Dispose has unhooked them, so a second Dispose does nothing.
		/// </summary>
		IConnectionService mConnectionService;
		#endregion

		#region Construction
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="serviceProvider">The designer's service provider.</param>
		public BlockKeyController(IServiceProvider serviceProvider)
		{
			if (serviceProvider == null)
				throw new ArgumentNullException("serviceProvider");

			// A missing service raises ServiceNotAvailableException, so a controller is never
			// built without its event subscriptions.
			mConnectionService = serviceProvider.GetService(typeof(IConnectionService)) as IConnectionService;
			if (mConnectionService == null)
				throw new ServiceNotAvailableException(typeof(IConnectionService));
			
			// These subscriptions keep this instance reachable from the service until Dispose
			// removes them.
			mConnectionService.PortConnected += new PortConnectionEventHandler(mConnectionService_PortConnected);
			mConnectionService.PortDisconnected += new PortDisconnectionEventHandler(mConnectionService_PortDisconnected);
			mConnectionService.LinkPortChanged += new LinkEventHandler(mConnectionService_LinkPortChanged);
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			if (mConnectionService != null)
			{
				// Removing a newly created delegate works because delegates for the same target
				// and method compare equal.
				mConnectionService.PortConnected -= new PortConnectionEventHandler(mConnectionService_PortConnected);
				mConnectionService.PortDisconnected -= new PortDisconnectionEventHandler(mConnectionService_PortDisconnected);
				mConnectionService.LinkPortChanged -= new LinkEventHandler(mConnectionService_LinkPortChanged);
				mConnectionService = null;
			}
		}

		#endregion

		#region Events

		private void mConnectionService_LinkPortChanged(object sender, LinkEventArgs e)
		{
			// A link moved to another port is handled as a fresh connection from its source port,
			// so only the source side decides whether keys are recomputed.
			OnPortConnected(e.Link, e.Link.SourcePort, e.Link.TargetPort);
		}

		private void mConnectionService_PortDisconnected(object sender, PortDisconnectionEventArgs e)
		{
			OnPortDisconnected(e.Link, e.Port, e.OtherPort);
		}

		private void mConnectionService_PortConnected(object sender, PortConnectionEventArgs e)
		{
			OnPortConnected(e.Link, e.Port, e.OtherPort);
		}

		/// <summary>
		/// Method that occurs when one end of a link has been connected to a port.
		/// </summary>
		/// <param name="link">The link being changed.</param>
		/// <param name="port">The new port at one end of the link.</param>
		/// <param name="otherPort">The other port at the end of the link (if any).</param>
		protected void OnPortConnected(AutomationLink link, ConnectionPort port, ConnectionPort otherPort)
		{
			// Only two cases change the keys downstream: a link reaching an execution input, which
			// alters the flow into that node, or a link on a data output of a block that has no
			// execution input and whose host does not require execution, since such a block joins
			// the flow through its data links.
			if (port.InputPort)
			{
				if (port.PortStyle == ConnectionPortStyle.Execution)
					UpdateKeysDownstream((IGoNode)port.ParentNode);
			}
			else if (port.PortStyle == ConnectionPortStyle.Data &&
				port.ParentNode is ConnectionBlock)
			{
				ConnectionBlock block = (ConnectionBlock)port.ParentNode;
				if (!block.HasExecutionInput && !block.ConnectableHost.RequiresExecution)
					UpdateKeysDownstream(block);
			}
		}

		/// <summary>
		/// Method that occurs when one end of a link has been disconnected from a port.
		/// </summary>
		/// <param name="link">The link being changed.</param>
		/// <param name="port">The port that has been disconnected.</param>
		/// <param name="otherPort">The other port at the end of the link (if any).</param>
		protected void OnPortDisconnected(AutomationLink link, ConnectionPort port, ConnectionPort otherPort)
		{
			// A disconnect may arrive without a port; then nothing is recomputed.
			if (port == null)
				return;

			IGoNode node = null;

			if (port.InputPort)
			{
				if (port.PortStyle == ConnectionPortStyle.Execution)
					node = (IGoNode)port.ParentNode;
			}
			else if (port.PortStyle == ConnectionPortStyle.Data &&
				port.ParentNode is ConnectionBlock)
			{
				ConnectionBlock block = (ConnectionBlock)port.ParentNode;
				if (!block.HasExecutionInput && !block.ConnectableHost.RequiresExecution)
					node = block;
			}

			if (node != null)
				UpdateKeysDownstream(node);
		}
		#endregion

		#region Visitation

		/// <summary>
		/// Depth-first walk forward along execution links. nodeList is shared by the whole walk, so
		/// each node is updated at most once even where paths merge or loop. upstreamKeyList maps a
		/// context id to the block that supplied it.
		/// </summary>
		private static void UpdateKeysDownstream(IGoNode node, Hashtable upstreamKeyList, ArrayList nodeList)
		{
			if (nodeList.Contains(node))
				return;

			nodeList.Add(node);

			ConnectionBlock block = node as ConnectionBlock;
			if (block != null)
			{
				// The block receives the keys gathered so far before its own are added, so it only
				// sees keys from blocks before it; a contextless host adds none.
				block.UpdateUpstreamKeys(upstreamKeyList);
				if (!block.ConnectableHost.Contextless)
				{
					foreach (KeyInfo info in block.ConnectableHost.KeyInfos)
					{
						// The first block to supply a context id keeps it, and later duplicates
						// are ignored.
						if (! upstreamKeyList.Contains(info.CloneContextId))
							upstreamKeyList.Add(info.CloneContextId, block);
					}
				}
			}

			// Account for Execution links between LabelBlocks and JumpBlocks
			foreach(IGoNode n in AccountForLabelBlocks(node))
			{
				// For a label block, the incoming links of every jump to that label are examined
				// instead of its own. Data links from blocks that have no execution input but will
				// execute bring those blocks into the flow here, and they are updated before the
				// walk continues.
				foreach(AutomationLink link in n.SourceLinks)
				{
					if (!link.IsRemoving && link.FromPort != null &&
						link.ToPort != null && !link.ExecutionLink)
					{
						IGoNode fromNode = ((GoObject)link.FromNode).ParentNode as IGoNode;
						ConnectionBlock b = fromNode as ConnectionBlock;
						if (b != null && !b.HasExecutionInput && b.WillExecute)
						{
							b.UpdateUpstreamKeys(upstreamKeyList);
							// These blocks' keys are added only when the current node is a block
							// whose host is not contextless.
							if (block != null && !block.ConnectableHost.Contextless)
							{
								foreach (KeyInfo info in b.ConnectableHost.KeyInfos)
								{
									if (! upstreamKeyList.Contains(info.CloneContextId))
										upstreamKeyList.Add(info.CloneContextId, b);
								}
							}
						}
					}
				}
			}

			// A jump block continues from its matching label, so the outgoing execution links
			// followed are the label's.
			IGoNode fn = AccountForJumpBlocks(node);
			foreach(AutomationLink link in fn.DestinationLinks)
			{
				if (!link.IsRemoving && link.ExecutionLink)
				{
					IGoNode toNode = ((GoObject)link.ToNode).ParentNode as IGoNode;

					// Each outgoing execution link gets its own copy, so keys added for one branch
					// never reach a sibling branch.
					Hashtable newKeys = (Hashtable)upstreamKeyList.Clone();
					if (link.SourcePort.MemberInfo != null)
					{
						// When the source member carries ProvideCustomKeysEventAttribute with
						// ProvidesCustomKeys set, the host's key context ids for that member go
						// into this branch's copy only. For example, a member yielding two ids
						// adds both to newKeys and neither to upstreamKeyList.
						object[] attrs = link.SourcePort.MemberInfo.GetCustomAttributes(typeof(ProvideCustomKeysEventAttribute), true);
						if (attrs.Length > 0)
						{
							ProvideCustomKeysEventAttribute pkea = (ProvideCustomKeysEventAttribute)attrs[0];
							if (pkea.ProvidesCustomKeys)
							{
								foreach (ComponentIdentity ci in ((IConnectionBlock)node).ConnectableHost.GetKeyContextIds(link.SourcePort.MemberInfo))
								{
									if(!newKeys.ContainsKey(ci))
										newKeys.Add(ci, node);
								}
							}
						}
					}
					// Recursion shares nodeList, so a node already reached through another branch
					// is not revisited.
					UpdateKeysDownstream(toNode, newKeys, nodeList);
				}
			}
		}

		/// <summary>
		/// Returns the nodes whose incoming links count as this node's. That is the node itself,
		/// or, for a label block, every jump block in the document whose jump host targets the
		/// label's unique id (possibly none, and never the label itself).
		/// </summary>
		private static IEnumerable<IGoNode> AccountForLabelBlocks(IGoNode node)
		{
			List<IGoNode> nodes = new List<IGoNode>();

			LabelBlock lb = node as LabelBlock;
			if (lb == null)
				nodes.Add(node);
			else
			{
				foreach(GoObject obj in ((GoNode)node).Document)
				{
					JumpBlock jb = obj as JumpBlock;
					if (jb != null && jb.JumpHost.InstanceUniqueId == lb.LabelHost.UniqueId)
						nodes.Add(jb);
				}
			}
			return nodes;
		}

		/// <summary>
		/// Returns the first label in the document whose id matches the jump's target, or the node
		/// itself when it is not a jump or no label matches.
		/// </summary>
		private static IGoNode AccountForJumpBlocks(IGoNode node)
		{
			IGoNode jumpNode = null;
			JumpBlock jb = node as JumpBlock;
			if (jb != null)
			{
				foreach(GoObject obj in ((GoNode)node).Document)
				{
					LabelBlock lb = obj as LabelBlock;
					if (lb != null && jb.JumpHost.InstanceUniqueId == lb.LabelHost.UniqueId)
					{
						jumpNode = lb;
						break;
					}
				}
			}
			if (jumpNode != null)
				return jumpNode;
			return node;
		}

		/// <summary>
		/// Builds the starting key table for a node. Each incoming execution link is traced back
		/// through all upstream blocks, recording for each block the link by which it was first
		/// reached. Each block that is not contextless contributes the key context ids its host
		/// gives for that link's source member, and the first block to supply an id keeps it.
		/// </summary>
		private static Hashtable GetUpstreamKeyedContextIds(IGoNode node)
		{
			Hashtable list = new Hashtable();

			foreach(AutomationLink thisLink in node.SourceLinks)
			{
				if (!thisLink.IsRemoving && thisLink.ExecutionLink)
				{
					Dictionary<IConnectionBlock, AutomationLink> linksFromBlocks = new Dictionary<IConnectionBlock, AutomationLink>();
					GetUpstreamBlocksAndLinks(thisLink.FromNode as GoObject, thisLink, linksFromBlocks);

					foreach(IConnectionBlock block in linksFromBlocks.Keys)
					{
						if (!block.ConnectableHost.Contextless)
						{
							foreach (ComponentIdentity ci in  block.ConnectableHost.GetKeyContextIds(linksFromBlocks[block].SourcePort.MemberInfo))
							{
								if (!list.Contains(ci))
									list.Add(ci, block);
							}
						}
					}
				}
			}

			// If this block does not have execution links, and it will execute (due to connections on the data ports)
			// then we need to get upstream keys that apply to it.

			if (node is ConnectionBlock)
			{
				ConnectionBlock block = (ConnectionBlock)node;
				if (!block.HasExecutionInput && block.WillExecute)
				{
					// For a data-driven block, the blocks traced back from the nodes its outgoing
					// links lead to contribute all of their hosts' key infos, not only those of
					// one member.
					foreach (IGoLink thisLink in block.DestinationLinks)
					{
						AutomationLink automationLink = ((AutomationLink)thisLink);
						if (!automationLink.IsRemoving)
						{
							ArrayList blockList = new ArrayList();
							GetUpstreamBlocks(automationLink.ToNode as GoObject, blockList);
							
							foreach (IConnectionBlock thisBlock in blockList)
							{
								if (!thisBlock.ConnectableHost.Contextless)
								{
									foreach (KeyInfo info in thisBlock.ConnectableHost.KeyInfos)
									{
										if (!list.Contains(info.CloneContextId))
											list.Add(info.CloneContextId, thisBlock);
									}
								}
							}
						}
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Collects every connection block reached backwards from goObject's parent node. Execution
		/// links are always followed, but data links only when the current block will execute. The
		/// Contains checks stop revisits so cycles end, and label blocks are traced back through
		/// their matching jumps.
		/// </summary>
		static void GetUpstreamBlocks(GoObject goObject, ArrayList blockList)
		{
			if (goObject == null)
				return;

			IGoNode parentNode = goObject.ParentNode as IGoNode;
			IConnectionBlock thisBlock = parentNode as IConnectionBlock;
			if (blockList.Contains(thisBlock))
				return;

			if (thisBlock != null)
				blockList.Add(thisBlock);

			if (parentNode != null)
			{
				// Account for Execution links between LabelBlocks and JumpBlocks
				foreach (IGoNode n in AccountForLabelBlocks(parentNode))
				{
					foreach (IGoLink link in n.SourceLinks)
					{
						AutomationLink automationLink = (AutomationLink)link;
						if (!automationLink.IsRemoving)
						{
							if (automationLink.ExecutionLink)
							{
								if (! blockList.Contains(automationLink.FromNode))
									GetUpstreamBlocks(((GoObject)automationLink.FromNode).ParentNode, blockList);
							}
							else if (thisBlock != null && thisBlock.WillExecute)
							{
								ConnectionBlock parentBlock = ((GoObject)automationLink.FromNode).ParentNode as ConnectionBlock;
								if (parentBlock != null)
									GetUpstreamBlocks(parentBlock, blockList);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Works like GetUpstreamBlocks but also records the link through which each block was
		/// first reached; later visits return early, so that first link is the one kept.
		/// </summary>
		static void GetUpstreamBlocksAndLinks(GoObject goObject, AutomationLink thisLink, Dictionary<IConnectionBlock, AutomationLink> linksFromBlocks)
		{
			if (goObject == null)
				return;

			IGoNode parentNode = goObject.ParentNode as IGoNode;
			IConnectionBlock thisBlock = parentNode as IConnectionBlock;
			if (linksFromBlocks.ContainsKey(thisBlock))
				return;

			if (thisBlock != null)
				linksFromBlocks.Add(thisBlock, thisLink);

			if (parentNode != null)
			{
				// Account for Execution links between LabelBlocks and JumpBlocks
				foreach (IGoNode n in AccountForLabelBlocks(parentNode))
				{
					foreach (IGoLink link in n.SourceLinks)
					{
						AutomationLink automationLink = (AutomationLink)link;
						if (!automationLink.IsRemoving)
						{
							if (automationLink.ExecutionLink)
							{
								if (!linksFromBlocks.ContainsKey(((GoObject)automationLink.FromNode).ParentNode as IConnectionBlock))
									GetUpstreamBlocksAndLinks(((GoObject)automationLink.FromNode).ParentNode, automationLink, linksFromBlocks);
							}
							else if (thisBlock != null && thisBlock.WillExecute)
							{
								ConnectionBlock parentBlock = ((GoObject)automationLink.FromNode).ParentNode as ConnectionBlock;
								if (parentBlock != null)
									GetUpstreamBlocksAndLinks(parentBlock, automationLink, linksFromBlocks);
							}
						}
					}
				}
			}
		}
		#endregion

		#region Helpers

		/// <summary>
		/// Given a starting node, updates all of downstream connection blocks.  This
		/// involves determining what keyed contexts to pass to each one.
		/// </summary>
		/// <param name="node">The node on which the computations will be performed.</param>
		public static void UpdateKeysDownstream(IGoNode node)
		{
			// Every call starts a fresh walk: keys gathered from upstream seed the table, and the
			// visited list starts empty.
			Hashtable upstreamKeyList = GetUpstreamKeyedContextIds(node);
			UpdateKeysDownstream(node, upstreamKeyList, new ArrayList());
		}
		#endregion
	}
}
