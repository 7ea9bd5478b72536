/*
 * Designer block for a ListLoop host that infers the loop's item type from whatever is linked to
 * the host's "List" input. The inferred type comes, in order of precedence, from a clone
 * collection's or single-control collection's instance type, a ListType attribute, an array
 * element type, or the first generic argument. The loop's dynamic typed-item property is then
 * retyped to match. For clone collections the block also records the chain of cloneable-root
 * ancestor ids as yielded context ids and refreshes block keys downstream of the ItemYielded link.
 * OnLinksDeserialized rebuilds those ids from existing links, and OnRemove detaches the event
 * handler.
 */
using System;
using System.Collections.Generic;
using Northwoods.Go;
using RaltaRix.Controls;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using PropertyInfo = System.Reflection.PropertyInfo;
using RaltaRix.Design;
using System.Reflection;
using System.ComponentModel;
using RaltaRix.Reflection;
using RaltaRix.Utils;

namespace RaltaRix.Controls.Design.ConnectionBlocks
{
	/// <summary>
	/// Summary description for ListLoopBlock.
	/// </summary>
	public class ListLoopBlock : ConnectionBlock
	{
        private IConnectionService mConnectionService;
		private ListLoop mListLoop;

        #region Constructors and Destructor
		public ListLoopBlock()
		{
		}
        #endregion Constructors and Destructor

        #region Helper Functions
		/// <summary>
		/// Walks from the context component up through its parents and collects the unique ids of
		/// cloneable roots, outermost first because each id is inserted at index 0. For the chain A
		/// (root) ← B ← C (root), starting at C, the list goes from [C] to [A, C].
		/// </summary>
		private void SetYieldedContextIds(ComponentIdentity contextId)
		{
			IComponentIndexService indexService = Site.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
            if (indexService == null)
                throw new ServiceNotAvailableException(typeof(IComponentIndexService));

			// An unknown id leaves the loop's current ids unchanged.
			IComponent component = indexService.GetInstance(contextId);
			if (component == null)
				return;

			List<ComponentIdentity> ids = new List<ComponentIdentity>();

			while (component != null)
			{
				if (HierarchyHelper.IsCloneableRoot(component))
					ids.Insert(0, ExtendedProperty.GetUniqueId(component));

				component = HierarchyHelper.GetParent(component);
			}

			mListLoop.SetYieldedContextIds(ids);
		}
        #endregion Helper Functions

        #region IConnectionBlock interface
        public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
		{
			base.Initialize (connectableHost, serviceProvider, initialCreate);

			if (!(ConnectableHost is ListLoop))
				throw new InvalidCastException("ListLoopBlock cannot be initialized with a ConnectableHost that is not a ListLoop");

			mListLoop = (ListLoop) ConnectableHost;
			
			mConnectionService = serviceProvider.GetService(typeof(IConnectionService)) as IConnectionService;

			if (mConnectionService == null)
				throw new ServiceNotAvailableException(typeof(IConnectionService));

            // Only connections are handled, so a disconnect keeps the last inferred item type.
            mConnectionService.PortConnected += new PortConnectionEventHandler(mConnectionService_PortConnected);
		}

		public override void OnRemove()
		{
			mConnectionService.PortConnected -= new PortConnectionEventHandler(mConnectionService_PortConnected);
			base.OnRemove();
        }
        #endregion IConnectionBlock interface

        #region event handlers
        private void mConnectionService_PortConnected(object sender, PortConnectionEventArgs e)
        {
            if (e.Port.ConnectableHost == mListLoop && e.Port.MemberInfo.Name == "List")
            {

              if (!(e.OtherPort.MemberInfo is PropertyInfo))
                throw new InvalidCastException("Data Port must connected to a Property member.");

              PropertyInfo prop = (PropertyInfo) e.OtherPort.MemberInfo;

              // The value object means "not yet determined"; the attribute, array and generic
              // fallbacks below run only while the type is still object.
              Type type = typeof(object);

              if (prop.PropertyType == typeof(CloneCollection))
              {
                // The type and the context come from the host of the block that owns the source
                // port.
                IConnectableHost cloneCollectionConnHost = ((IConnectionBlock) e.OtherPort.ParentNode).ConnectableHost;
					
                type = cloneCollectionConnHost.InstanceType;
					
                SetYieldedContextIds(cloneCollectionConnHost.InstanceUniqueId);

                // Refreshes keys from the node reached by the first link leaving the ItemYielded
                // port; the break limits this to one link.
                foreach (IGoLink goLink in DestinationLinks)
                {
                  AutomationLink link = (AutomationLink) goLink;

                  if (link.SourcePort != null && link.SourcePort.MemberInfo != null &&
                    link.SourcePort.MemberInfo.Name == "ItemYielded")
                  {
                    BlockKeyController.UpdateKeysDownstream(((GoObject) link.ToPort.Node).ParentNode as IGoNode);
                    break;
                  }
                }
              }
              else if (prop.PropertyType == typeof(ISingleControlCollection))
              {
                IConnectableHost collectionConnHost = ((IConnectionBlock) e.OtherPort.ParentNode).ConnectableHost;
                type = collectionConnHost.InstanceType;
              }
              else
              {
                // Any other source kind clears the yielded ids; the ISingleControlCollection
                // branch leaves them as they are.
                mListLoop.SetYieldedContextIds(null);
              }

              if (type == typeof(object))
              {
                // A ListType attribute on the property wins, then one on its type. For example,
                // List<string> without an attribute falls through to string, and a type with no
                // match stays object.
                ListTypeAttribute typeAttr = System.Attribute.GetCustomAttribute(prop, typeof(ListTypeAttribute), true) as ListTypeAttribute;

                if (typeAttr == null)
                  typeAttr = HierarchyHelper.GetSingleAttribute(prop.PropertyType, typeof(ListTypeAttribute), true) as ListTypeAttribute;

                if (typeAttr != null)
                  type = typeAttr.Type;
                else
                if (prop.PropertyType.IsArray)
                  type = TypeHelper.GetArrayElementType(prop.PropertyType, mListLoop.Site);
					
                else if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericArguments().Length > 0)
                  type = prop.PropertyType.GetGenericArguments()[0];
              }
              
              // Retypes the dynamic item property only when its type differs, which avoids
              // redundant member changes.
              PropertyInfo itemProperty = (PropertyInfo) Reflector.GetDynamicProperty(mListLoop.TYPED_ITEM, mListLoop);
				
              if (itemProperty.PropertyType != type)
                mListLoop.DynamicMembers.ChangePropertyType(itemProperty.Name, type);
            }
        }
        #endregion event handlers
        #region IPostLinkDeserializationHook interface

        public override void OnLinksDeserialized()
		{
			base.OnLinksDeserialized ();
			
			foreach (IGoPort port in Ports)
			{
				ConnectionPort connPort = (ConnectionPort) port;
			
				// Handles only the first input port named List; the break below stops after it.
				if (connPort.InputPort == false || connPort.MemberInfo.Name != "List")
					continue;

				foreach (IGoLink goLink in connPort.Links)
				{
					AutomationLink link = (AutomationLink) goLink;
					ConnectionPort srcPort = link.SourcePort;
				
					// Assumes the source member is a property; a port with any other kind of
					// member makes this cast throw.
					if (srcPort.MemberInfo != null && ((PropertyInfo) srcPort.MemberInfo).PropertyType == typeof(CloneCollection))
						SetYieldedContextIds(srcPort.ConnectableHost.InstanceUniqueId);
				}

				break;
			}
		}

		#endregion
		protected override bool ShowDesignCompName
		{
			get { return false; }
		}
	}
}
