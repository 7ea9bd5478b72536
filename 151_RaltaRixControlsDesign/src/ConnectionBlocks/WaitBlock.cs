/*
 * Shows a WaitHandleProvider on the canvas and stops the same wait handle from being linked to it
 * twice. After the base handling of each new connection, it checks only connections that land on
 * one of this block's body fittings. It then scans the block's incoming links for another
 * non-execution link from the same source instance. A duplicate is reported, the new link is
 * removed from the automation document, and a disconnection is raised so other listeners undo
 * their own state.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Northwoods.Go;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.ComponentModel;
using RaltaRix.Controls;
using RaltaRix.Utils;

namespace RaltaRix.Controls.Design.ConnectionBlocks
{
	/// <summary>
	/// The <see cref="WaitBlock"/> is used to visualize design-time and run-time elements in the 
	///	<b>Automation Canvas</b> related to the execution of a <see cref="WaitHandleProvider"/> control.
	/// </summary>
	/// <!-- RaltaRixAutomationDocumentation -->
	/// <RaltaRixAutomationVisual BlockType="FlexFitting" Width="300" Height="180">
	/// <Control>WaitHandleProvider</Control>
	/// <Ports>
	/// <Input />
	/// <Output />
	/// </Ports>
	/// </RaltaRixAutomationVisual>
	public class WaitBlock : FlexFittingBlock, IWaitBlock
    {
		/// <summary>
		/// implementation to disallow linking a waithandle multiple times
		/// </summary>
		/// <param name="port">The port to examine and its connections</param>
		/// <param name="otherPort">the port to examing and its connections</param>
		/// <param name="link">the new link that was just created from the ports</param>
    	protected override void OnPortConnected(ConnectionPort port, ConnectionPort otherPort, AutomationLink link)
		{
			//this should only matter with the fittings - ignore connections to the main tile
			const string errorMsg = "Cannot connect the same WaitHandle multiple times to this control.";
			// Base handling runs before any check, so a link that is rejected afterwards has still
			// gone through it.
			base.OnPortConnected(port, otherPort, link);

			//which port does not have the waitblock for the connectablehost?
			if (port.ConnectableHost == this.ConnectableHost)
			{
				//then the otherport must - and if so, the otherport must have a fittingblock
				if (BodyFittings.Contains(port.FittingBlock) == false)
					return;
			}
			else if (otherPort.ConnectableHost == this.ConnectableHost)
			{
				//then the otherport must - and if so, the otherport must have a fittingblock
				if (BodyFittings.Contains(otherPort.FittingBlock) == false)
					return;
			}
			else
			{
				// Neither port belongs to this block's host, so the connection is not checked.
				return;
			}

			//get any existing links to this waitblock
			foreach (AutomationLink anotherLink in SourceLinks)
			{
				// A duplicate is a different link that is not an execution link and whose source
				// host has both the same instance id and the same instance name as the new link's
				// source; the loop stops at the first one it finds.
				ConnectionPort anotherFromPort = (ConnectionPort)anotherLink.FromPort;
				ConnectionPort linkFromPort = (ConnectionPort)link.FromPort;
				if (anotherLink != link && anotherLink.ExecutionLink == false && anotherFromPort.ConnectableHost.InstanceUniqueId == linkFromPort.ConnectableHost.InstanceUniqueId && anotherFromPort.ConnectableHost.InstanceName == linkFromPort.ConnectableHost.InstanceName)
				{
					//show a message
					IUIService uiService = ServiceProvider.GetService(typeof(IUIService)) as IUIService;
					if (uiService == null)
						throw new ServiceNotAvailableException(typeof(IUIService));
					
					uiService.ShowMessage(errorMsg);

					//our work is done - on the new link
					Automator automator = (Automator) HierarchyHelper.GetDesignComponentForInstance(ConnectableHost);
					((AutomationDocument)automator.AutomationDocument).Remove(link);

					// The link has already been removed from the document by this point; the
					// disconnection raised next uses this service, which must be available.
					IConnectionService connectionService = ServiceProvider.GetService(typeof(IConnectionService)) as IConnectionService;
					if (connectionService == null)
						throw new ServiceNotAvailableException(typeof(IConnectionService));
				
					//propagate a disconnection so other hosts that do allow the same member to be linked more than once will be able to disconnect too.
					connectionService.OnPortDisconnected(link, link.TargetPort, link.SourcePort, link.TargetPort);

					//and return
					return;
				}
			}
		}

    	#region overrides
    	protected override bool ShowDesignCompName
    	{
    		get { return false; }
    	}
    	#endregion
    }
}
