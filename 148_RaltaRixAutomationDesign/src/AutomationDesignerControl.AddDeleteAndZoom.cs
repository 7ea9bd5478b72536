/*
 * Adds, deletes, groups and zooms blocks on the automation designer's GoView surface. The add
 * paths for type proxies, placeholders and supporting members all end in AddComponentToDocument.
 * It resolves a ConnectableHost, registers it in the automator's container, builds its block and
 * places it in mDocument, then recurses for supporting members and comments declared by
 * attributes. Changes are grouped in DesignerTransactions from mDesignerHost, which are cancelled
 * on failure (rethrown in most methods) and committed otherwise; nested adds pass
 * wrapInTransaction false so they join the caller's transaction. DeleteSelection runs user
 * confirmations and block and parent vetoes, and notifies links of disconnection, before it
 * removes parts and calls the base deletion.
 */
using Northwoods.Go;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// AutomationDesigner Control inherits from GraphObject Control.  
	/// </summary>
	public partial class AutomationDesignerControl : GoView, IAutomationView, Services.IAutomationDesigner, IConnectionService, IToolboxComponentCreator, IAutomationToolboxBridge
	{
        #region AddTypeProxy

        /// <summary>
        /// Add a TypeProxy block to the selected Automator.  Add placeholder blocks for member objects and link them to the TypeProxy block.
        /// </summary>
        /// <param name="proxiedType">The instance type supported by backend of the TypeProxy block.</param>
        /// <param name="incomingDataPort">the present port from the drag and drop operation from the parent window (must be of an input style)</param>
        /// <param name="position">The x,y coordinate to be ascribed to the location of this block. (The centered position of this block).</param>
        /// <param name="proxyName">The name given to this proxy</param>
        /// <param name="autoLink">flag that determines if the incoming data port should auto link to this created Type Proxy's incoming data port automatcally</param>
        public CustomConnectionBlock AddTypeProxy(Type proxiedType, IConnectionPort incomingDataPort, Point position, string proxyName, bool autoLink)
        {
            #region Parameter Validation
            // The type is the only required argument; incomingDataPort may be null, in which case
            // no link is made even when autoLink is set.
            if (proxiedType == null)
            {
                throw new ArgumentNullException("proxiedType");
            }
            #endregion

            // Base for a generated instance name. For an array type the trailing "[]" becomes
            // "Array", so Int32[] yields "Int32Array" and, below, a requested name of
            // "Int32ArrayProxy".
            string initialName = proxiedType.Name;
            if (proxiedType.IsArray)
            {
                if (initialName.EndsWith("[]"))
                {
                    initialName = initialName.Remove(initialName.Length - 2, 2);
                    initialName += "Array";
                }
            }

            string proxyInstanceName;
            // With no caller name, the type-derived name plus "Proxy" goes through GetValidName. A
            // caller name first has the characters the naming service rejects stripped; it is used
            // as is only if the service then accepts it, and otherwise it too goes through
            // GetValidName.
            if (string.IsNullOrEmpty(proxyName))
            {
                proxyInstanceName = GetValidName( initialName + "Proxy");
            }
            else
            {
                INamingService extendedNameCreationService = mAutomator.ServiceContainer.GetService<INamingService>(true);
                proxyName = extendedNameCreationService.StripInvalidChars(proxyName);
                if (extendedNameCreationService.IsValidName(proxyName))
                {
                    proxyInstanceName = proxyName;
                }
                else
                {
                    proxyInstanceName = GetValidName(proxyName);
                }
            }

            // Container add, block creation and the optional link all happen inside this one
            // transaction, so one undo reverses them together.
            DesignerTransaction transaction = mDesignerHost.CreateTransaction("Extracted Proxy");
            try
            {

                // ApplyScope runs before the proxy joins the automator's container, so the proxy
                // is already scoped when it is added under proxyInstanceName.
                TypeProxy proxy = new TypeProxy(proxiedType);
                this.ApplyScope(proxy);

                mAutomator.Container.Add(proxy, proxyInstanceName);

                // No member infos and no title are passed; wrapInTransaction is false so the block
                // joins the transaction opened above instead of opening a second one. The result
                // is null when AddComponentToDocument resolves no host.
                GoObject addedBlock = AddComponentToDocument(proxy, ExtendedProperty.GetUniqueId(proxy), typeof(TypeProxy), new MemberInfo[0], null, position, false, false);
                var addedTypeProxy = addedBlock as ConnectionBlocks.ConnectionBlock;
                // The link target is the first fitting whose InPort has data style, and its
                // concrete in-port receives the link. If no fitting qualifies, or the incoming
                // port is null, the block is added unlinked.
                if (autoLink && addedBlock is ConnectionBlocks.ConnectionBlock)
                {
                    ConnectionPort targetPort = null;
                    foreach (FittingBlock fittingBlock in addedTypeProxy.Fittings)
                    {
                        if (fittingBlock.InPort != null && fittingBlock.InPort.PortStyle == ConnectionPortStyle.Data)
                        {
                            targetPort = fittingBlock.ConcreteInPort;
                            break;
                        }
                    }

                    if (targetPort != null && incomingDataPort != null)
                    {
                        //this is to force a link to be created.  Otherwise, it is a deferred link and the TypeProxy.Value is fails to
                        //be updated
                        IGoIdentifiablePart link = (IGoIdentifiablePart)CreateLink(incomingDataPort, targetPort);
                    }
                }

                // A block that isn't a ConnectionBlock yields null here, though it stays in the
                // document.
                return addedTypeProxy;
            }
            catch
            {
                // Cancelling and nulling the transaction keeps the finally block from committing
                // it; the exception then goes on to the caller.
                transaction.Cancel();
                transaction = null;
                throw;
            }
            finally
            {
                if (transaction != null)
                {
                    // Reached on success too, after the return above, since finally runs once the
                    // return value is set.
                    transaction.Commit();
                }
            }
        }


        /// <summary>
        /// Add placeholder blocks for member objects and link them to the TypeProxy block.
        /// </summary>
        /// <param name="connectableType">The ConnectableHost instance type.</param>
        /// <param name="instanceType">The type of instance which the ConnectableHost will be associated with.</param>
        /// <param name="memberInfo">The member info instance for the class that the placeholder will be associated with.</param>
        public IConnectionBlock AddPlaceholderBlock(Type connectableType, Type instanceType, MemberInfo memberInfo)
        {
            // The component is created through the designer host, so it exists there before a
            // block is built for it. If connectableType doesn't produce a ConnectableHost, the
            // cast leaves placeholder null.
            IConnectableHost placeholder = mDesignerHost.CreateComponent(connectableType) as ConnectableHost;
            // Each placeholder gets a fresh identity generated from "Placeholder", separate from
            // the instance it stands for.
            ComponentIdentity uniqueId = ComponentIdentity.Generate("Placeholder");

            // Placed at the document origin inside its own transaction. The single memberInfo
            // sends host resolution down the member-info branch, where, unless instanceType
            // carries a ConnectableTypeAttribute, an uninitialized ConnectableHost instance is
            // reused rather than replaced.
            return AddComponentToDocument(placeholder, uniqueId, instanceType, new MemberInfo[] { memberInfo }, null, Point.Empty, false) as IConnectionBlock;
        }


        /// <summary>
        /// Add a TypeProxy block to the selected Automator.  Add placeholder blocks for member objects and link them to the TypeProxy block.
        /// </summary>
        /// <param name="port">the present port from the drag and drop operation</param>
        /// <param name="position">The x,y coordinate to be ascribed to the location of this block. (The centered position of this block).</param>
        /// <param name="proxyName">The name given to this proxy</param>
        /// <param name="autoLink">flag that determines if the port should auto link to this created Type Proxy Automically</param>
        public IConnectionBlock AddTypeProxy(IConnectionPort port, Point position, string proxyName, bool autoLink)
        {
             // Forwards to an AddTypeProxy overload with the port cast to ConnectionPort; an
             // IConnectionPort of any other class arrives there as null.
             return AddTypeProxy(port as ConnectionPort, position, proxyName, autoLink);
        }

        #endregion


		/// <summary>
		/// Shortest overload: wraps the addition in its own designer transaction, with no block
		/// title and with supporting blocks added.
		/// </summary>
		public GoObject AddComponentToDocument(object instance, ComponentIdentity instanceUniqueId, Type instanceType , 
			MemberInfo[] memberInfos, string subProperty, Point position, bool fromObjectInspector)
		{
			return AddComponentToDocument(instance, instanceUniqueId, instanceType, memberInfos, subProperty, position, fromObjectInspector, true);
		}

		
		/// <summary>
		/// Lets the caller choose whether to open a transaction; passes a null title, so the host's
		/// own title is kept, and keeps supporting blocks on.
		/// </summary>
		public GoObject AddComponentToDocument(object instance, ComponentIdentity instanceUniqueId, Type instanceType , 
            MemberInfo[] memberInfos, string subProperty, Point position, bool fromObjectInspector, bool wrapInTransaction)
		{
			return AddComponentToDocument(instance, instanceUniqueId, instanceType, memberInfos, subProperty, position, fromObjectInspector, wrapInTransaction, null);
		}

		/// <summary>
		/// Resolves a ConnectableHost for the instance, registers it in the automator's container,
		/// builds and places its block, then adds any supporting blocks and comments declared on
		/// the instance's type. Returns the new GoNode, or null when no host is resolved or
		/// CreateBlock yields no block. memberInfos must not be null, since its Length is read
		/// before any other check.
		/// </summary>
		public GoObject AddComponentToDocument(object instance, ComponentIdentity instanceUniqueId, Type instanceType , MemberInfo[]
			memberInfos, string subProperty, Point position, bool fromObjectInspector, bool wrapInTransaction, string blockTitle, bool addSupportingBlocks=true)
		{
			GoNode newBlock = null;
			ConnectableHost host = null;

			//Do not search for supporting members on ConnectableHost that are being added from the Object Inspector.
			if (instance is IConnectableHost && memberInfos.Length == 0) 
			{
				// A type marked with StartingMemberAttribute (searched up the hierarchy) is not
				// used as its own host and falls through to the attribute and member-info
				// branches. An IConnectableHost that isn't a ConnectableHost also leaves host
				// null.
				var startingMemberAttribute = HierarchyHelper.GetSingleAttribute(instance.GetType(), typeof(StartingMemberAttribute), true) as StartingMemberAttribute;
				if (startingMemberAttribute == null)
				{
					host = instance as ConnectableHost;
				}
			}

            if (host == null)
            {
                // instanceType must be non-null whenever this branch runs. A
                // ConnectableTypeAttribute on it names the host type, which the factory builds
                // under instanceUniqueId in the automator's service container and container.
                var connectableTypeAttribute = instanceType.GetCustomAttribute<ConnectableTypeAttribute>(true);
                if (connectableTypeAttribute != null)
                {
                    host = (ConnectableHost)ConnectableHostFactory.CreateConnectableHost(connectableTypeAttribute.Type, instanceUniqueId, mAutomator.ServiceContainer, mAutomator.Container);
                }
            }

			if (memberInfos.Length > 0)
			{
				// Several MethodInfos are treated as overloads of one method; the user picks one
				// in the overload window, and the array is reduced to that choice before host
				// creation.
				if (memberInfos[0].MemberType == MemberTypes.Method && memberInfos.Length > 1)
				{
					// if there is more than 1 overload then we need to show the overload selection window
					memberInfos = new[] { mAutomationUIBridge.ShowMethodOverloadWindow(memberInfos) };
				}

                // Only reached when neither earlier branch produced a host.
                if (host == null)
                {
                    host = instance as ConnectableHost;
                    //if instance is already a placeholder, don't create another host. Simply adjust the UI
                    if (!(host != null && !host.Initialized))
                    {
                        // The condition is true unless the instance is a ConnectableHost that
                        // isn't yet initialized. Such an uninitialized host is kept as the block's
                        // host, and any other instance gets a new host built from the first member
                        // info.
                        host =
                            (ConnectableHost)
                            ConnectableHostFactory.CreateConnectableHost(memberInfos[0], instanceUniqueId, mAutomator.ServiceContainer,
                                                                      mAutomator.Container);
                    }

                    // A placeholder host records the full name of the chosen member's declaring
                    // type, e.g. a member of System.String gives "System.String".
                    if (host != null && host.IsPlaceholder)
                    {
                        host.InstanceTypeName = memberInfos[0].DeclaringType.ToString();
                    }
                }
			}

            // Without a host no block can be drawn, so a component instance is only selected
            // through the selection service and the caller gets null.
            if (host == null)
            {
                if (instance is IComponent)
                {
                    if (mSelectionService != null)
                        mSelectionService.SetSelectedComponents(new[] {instance});
                }
			    return null;
			}

		    // With wrapInTransaction false, dt stays null and all changes belong to whatever
		    // transaction the caller holds; the catch and finally below then only rethrow.
		    DesignerTransaction dt = null;
            if (wrapInTransaction)
            {
			    dt = mDesignerHost.CreateTransaction("Add Main Block and Supporting Blocks");
            }

			try
			{
				// Priming comes first because UsesSubProperty and SubProperty are read from the
				// host right after it.
				host.PrimeInstanceInfo(instanceUniqueId, memberInfos, instanceType, subProperty);
				if (!string.IsNullOrEmpty(blockTitle))
				{
					// Example: title "Order" with SubProperty "Total" gives "Order.Total". A null
					// or empty title leaves the host's title untouched.
					if (host.UsesSubProperty)
					{
						host.CustomTitle = blockTitle + "." + host.SubProperty;
					}
					else
					{
						host.CustomTitle = blockTitle;
					}
				}
				//add to ConnectableHost to design container

				if (host.Site == null || host.Site is ComponentSite)
				{
					// A host with no site, or one sited by a ComponentSite, is resited in the
					// automator's container under a name from the naming service; a host sited any
					// other way is left as it is and skips PostContainerAdd. If the naming service
					// is missing, the container add is skipped but PostContainerAdd still runs.
					host.Site = null;
					var extendedNameCreationService = mAutomator.ServiceContainer.GetService<INamingService>(true);

					if ((extendedNameCreationService != null))
					{
						string name = extendedNameCreationService.CreateName(mAutomator.Container, host.GetType());
						mAutomator.Container.Add(host, name);
					}

					host.PostContainerAdd();
				}
							
				// CreateBlock picks the block for the host; a null result skips all document work
				// below and selects the instance instead.
				IConnectionBlock block = CreateBlock(host, mAutomator.ServiceContainer);
                newBlock = block as GoNode;

				//Create move out block components and add to designer host
				//Add to document
				if (block != null)
				{
					// Initialize runs before positioning, and the PartID is taken from the
					// document so it is set before AddObject runs.
					block.Initialize(host, mAutomator.ServiceContainer, true);
					newBlock.Position = position;
					newBlock.PartID = mDocument.GetNextPartID();

                    ConnectableEvent ce = block.ConnectableHost as ConnectableEvent;
                    // No other event ids for the same source means this is its only event, so the
                    // block starts collapsed. The cast expects every block built for a
                    // ConnectableEvent to be a CustomConnectionBlock.
                    if (ce != null && !ce.OtherEventSourceIds.Any())
                    {
                        // If we are adding a ConnectableEvent block that's the only event for that event source, then let's collapse it by default
                        ((CustomConnectionBlock)block).CollapseHandle.SetCollapsedState(true);
                    }

					mDocument.AddObject(newBlock);
					// The new block becomes the only selected object in the view.
					this.Selection.Clear();
					this.Selection.Add( newBlock);
					// A block that is itself an IComponent is also registered in the automator's
					// container.
					IComponent newComponent = newBlock as IComponent;
                    if (newComponent != null)
                    {
                        this.mAutomator.Container.Add(newComponent);
                    }
				}
				else if (instance != null)
				{
                    if (mSelectionService != null)
                        mSelectionService.SetSelectedComponents(new[] { instance });
				}

				// Records the assembly of the host's instance type with the type resolution
				// service; a host with no instance type skips this.
				if (host.InstanceType != null)
				{
					mTypeResolutionService.ReferenceAssembly(host.InstanceType.Assembly.GetName());
				}

				// Supporting members are read from the runtime type of instance, including
				// inherited attributes, not from instanceType; a null instance means none.
				var supportingMemberAttributes =
                    instance == null
                        ? null
				        : instance.GetType().GetCustomAttributes<SupportingMemberAttribute>(true);

                if (addSupportingBlocks && supportingMemberAttributes != null)
                {
                    foreach (var sma in supportingMemberAttributes)
                    {
#pragma warning disable 219
                        Point offsetPosition = new Point();
#pragma warning restore 219

                        // The starting point is a corner of the new block relative to position,
                        // and unknown values fall to LowerLeft. Example: position (100, 200) with
                        // a block 80 wide and 40 high gives (180, 160) for UpperRight; attribute
                        // offsets 10 and -5 then give (190, 155).
                        switch (sma.StartingPoint)
                        {
                            case OffsetStartingPoint.LowerLeft:
                            default:
                                offsetPosition = new Point(position.X, position.Y);
                                break;
                            case OffsetStartingPoint.LowerRight:
                                offsetPosition = new Point(position.X + (int) newBlock.Width, position.Y);
                                break;
                            case OffsetStartingPoint.UpperLeft:
                                offsetPosition = new Point(position.X, position.Y - (int) newBlock.Height);
                                break;
                            case OffsetStartingPoint.UpperRight:
                                offsetPosition = new Point(position.X + (int) newBlock.Width,
                                                           position.Y - (int) newBlock.Height);
                                break;
                        }

                        offsetPosition.X += sma.OffsetX;
                        offsetPosition.Y += sma.OffsetY;

                        if (sma.IsComment)
                        {
                            // Comments are added directly at the computed point, inside the
                            // current transaction if there is one.
                            AddComment(sma.Comment, offsetPosition);
                        }
                        else
                        {
                            // Looks up the named member on the instance; a name that matches
                            // nothing is skipped without error.
                            var infos = Reflection.Reflector.GetMember(sma.MemberName, sma.MemberType, instance);
                            if (infos.Length == 0)
                                continue;

                            // A host is built from the first matching member under the parent's
                            // unique id, then added by recursion with wrapInTransaction false so
                            // it joins the outer transaction. The recursion reads supporting
                            // attributes from the member host's own type.
                            var memberHost = (ConnectableHost)
                                             ConnectableHostFactory.CreateConnectableHost(infos[0], instanceUniqueId,
                                                                                         mAutomator.ServiceContainer,
                                                                                         mAutomator.Container);
                            AddComponentToDocument(memberHost, instanceUniqueId, instanceType, infos, null,
                                                   offsetPosition, false, false);
                        }
                    }
                }
			}
			catch
			{
                // Cancelling covers everything added since the transaction began, recursive
                // additions included, and nulling prevents the commit in finally.
                if (dt != null)
				{
				    dt.Cancel();
				    dt = null;
				}
				throw;
			}
			finally
			{
                if (dt != null)
				{
					dt.Commit();
				}
			}
			
			// Null when CreateBlock returned no block, even though the host was already added to
			// the container.
			return newBlock;
		}

		/// <summary>
		/// Works like AddComponentToDocument, but the caller supplies the host, so there is no host
		/// resolution, no PrimeInstanceInfo, no sub-property suffix on the title and no collapsing
		/// of event blocks. The host must be a ConnectableHost; anything else, null included,
		/// returns null after selecting a component instance.
		/// </summary>
		public GoObject AddInvalidMemberBlockToDocument(object instance, ComponentIdentity instanceUniqueId, Type instanceType, MemberInfo[]
			memberInfos, string subProperty, Point position, bool fromObjectInspector, bool wrapInTransaction, string blockTitle, IConnectableHost host, bool addSupportingBlocks = true)
		{
			GoNode newBlock = null;

			if (!(host is ConnectableHost))
			{
                if (instance is IComponent)
                {
                    if (mSelectionService != null)
                        mSelectionService.SetSelectedComponents(new[] { instance });
                }
			    return null;
			}

			// Same transaction handling as AddComponentToDocument: created only when asked for,
			// cancelled and rethrown on failure, committed otherwise.
			DesignerTransaction dt = null;
			if (wrapInTransaction)
			{
				dt = mDesignerHost.CreateTransaction("Add Main Block and Supporting Blocks");
			}

			try
			{
				// The title is used as given, without a sub-property appended.
				if (!string.IsNullOrEmpty(blockTitle))
				{
					(host as ConnectableHost).CustomTitle = blockTitle;
				}
				//add to ConnectableHost to design container

				if (((ConnectableHost)host).Site == null || ((ConnectableHost)host).Site is ComponentSite)
				{
					((ConnectableHost)host).Site = null;
					// Same siting rule as in AddComponentToDocument: an unsited or
					// ComponentSite-sited host is named into the automator's container and then
					// gets PostContainerAdd.
					var extendedNameCreationService = mAutomator.ServiceContainer.GetService<INamingService>(true);

					if ((extendedNameCreationService != null))
					{
						string name = extendedNameCreationService.CreateName(mAutomator.Container, host.GetType());
						mAutomator.Container.Add((ConnectableHost)host, name);
					}

					((ConnectableHost)host).PostContainerAdd();
				}

				// The block is built for the supplied host, not for one derived from the member
				// infos.
				IConnectionBlock block = CreateBlock((ConnectableHost)host, mAutomator.ServiceContainer);
				newBlock = block as GoNode;

				//Create move out block components and add to designer host
				//Add to document
				if (block != null)
				{
					block.Initialize((ConnectableHost)host, mAutomator.ServiceContainer, true);
					newBlock.Position = position;
					newBlock.PartID = mDocument.GetNextPartID();
					mDocument.AddObject(newBlock);
					this.Selection.Clear();
					this.Selection.Add(newBlock);
					IComponent newComponent = newBlock as IComponent;
                    if (newComponent != null)
                    {
                        this.mAutomator.Container.Add(newComponent);
                    }
				}
				else if (instance != null)
				{
                    if (mSelectionService != null)
                        mSelectionService.SetSelectedComponents(new[] { instance });
				}

				if (((ConnectableHost)host).InstanceType != null)
				{
					mTypeResolutionService.ReferenceAssembly(((ConnectableHost)host).InstanceType.Assembly.GetName());
				}

                // Supporting members come from the instance's type, not the host's, and each one
                // is added through AddComponentToDocument rather than through this method.
                var supportingMemberAttributes =
                    instance == null
                        ? null
                        : instance.GetType().GetCustomAttributes<SupportingMemberAttribute>(true);

                if (addSupportingBlocks && supportingMemberAttributes != null)
                {
                    foreach (var sma in supportingMemberAttributes)
                    {
#pragma warning disable 219
                        Point offsetPosition = new Point();
#pragma warning restore 219

                        switch (sma.StartingPoint)
                        {
                            case OffsetStartingPoint.LowerLeft:
                            default:
                                offsetPosition = new Point(position.X, position.Y);
                                break;
                            case OffsetStartingPoint.LowerRight:
                                offsetPosition = new Point(position.X + (int)newBlock.Width, position.Y);
                                break;
                            case OffsetStartingPoint.UpperLeft:
                                offsetPosition = new Point(position.X, position.Y - (int)newBlock.Height);
                                break;
                            case OffsetStartingPoint.UpperRight:
                                offsetPosition = new Point(position.X + (int)newBlock.Width,
                                                           position.Y - (int)newBlock.Height);
                                break;
                        }

                        offsetPosition.X += sma.OffsetX;
                        offsetPosition.Y += sma.OffsetY;

                        if (sma.IsComment)
                        {
                            AddComment(sma.Comment, offsetPosition);
                        }
                        else
                        {
                            var infos = Reflection.Reflector.GetMember(sma.MemberName, sma.MemberType, instance);
                            if (infos.Length == 0)
                                continue;

                            var memberHost = (ConnectableHost)
                                             ConnectableHostFactory.CreateConnectableHost(infos[0], instanceUniqueId,
                                                                                         mAutomator.ServiceContainer,
                                                                                         mAutomator.Container);
                            AddComponentToDocument(memberHost, instanceUniqueId, instanceType, infos, null,
                                                   offsetPosition, false, false);
                        }
                    }
                }

			}
			catch
			{
                if (dt != null)
                {
                    dt.Cancel();
                    dt = null;
                }
                throw;
            }
            finally
            {
                if (dt != null)
                {
                    dt.Commit();
				}
            }

			return newBlock;
		}




        /// <summary>
        /// Deletes the selection after a chain of confirmations and vetoes; any refusal or veto
        /// returns before anything is removed.
        /// </summary>
        public override void DeleteSelection(GoSelection sel)
        {
            //If we are trying to remove an entry point from designer, warn the user about its usages and test cases
            if (sel.Any(s => s is EntryPointBlock))
            {
                // Usage is first checked for the automator itself; if it is unused and external,
                // the scoped container it belongs to is checked instead, and that result and its
                // text replace the first.
                var usageService = this.mAutomator.Site.GetService<IUsageHelperService>(true);

                string confirmationMessage = "Are you sure you want to delete this Entry Point?";

                string usageResult;
                // usageResult carries the text listing dependent automations, which is shown in
                // the message below.
                bool usageCheck = usageService.IsComponentUsed(this.mAutomator, new ComponentIdentity[] { this.mAutomator.UniqueId }, out usageResult);

                if (!usageCheck && ((IExternalizable)mAutomator).IsExternal)
                {
                    var studioHelperService = this.mAutomator.Site.GetService<Torrovio.RaltaRix.Design.IStudioScopedAutomationHelper>(true);
                    string parentContainerId = studioHelperService.GetScopedContainerId(this.mAutomator.UniqueId.ToString());
                    // A null or empty container id leaves the first usage result standing.
                    if (!String.IsNullOrEmpty(parentContainerId))
                    {
                        ComponentIdentity parentContainerGuid = new ComponentIdentity(parentContainerId);
                        var parentContainer = this.mCompIndexService.GetInstance(parentContainerGuid);
                        usageCheck = usageService.IsComponentUsed(parentContainer, new ComponentIdentity[] { parentContainerGuid }, out usageResult);
                    }
                }


                // Unit tests are looked up by the automator's id, not by the entry point block.
                bool hasUnitTests = mUnitTestsValidationService.ContainsTests(this.mAutomator.UniqueId);

                string continueMessage = "";
                string buildingMessage = "";
                string eventMessage = "";


                // The clauses combine: tests alone give " will delete its test cases", usage alone
                // gives " may break the following automations", and both give " will delete its
                // test cases and may break the following automations". continueMessage stays
                // empty.
                if (hasUnitTests)
                {
                    buildingMessage += " will delete its test cases";
                }

                if (usageCheck)
                {
                    if (hasUnitTests)
                        buildingMessage += " and";
                    buildingMessage += " may break the following automations";
                    eventMessage += usageResult;


                }

                // Without tests or usages the plain question is asked; otherwise the prefix,
                // clauses, usage list and continue text are joined with line breaks.
                if ((hasUnitTests) || (usageCheck))
                {
                    confirmationMessage = string.Format(CONFIRMATION_PREFIX + continueMessage + buildingMessage + ".");

                    confirmationMessage = confirmationMessage + Environment.NewLine + Environment.NewLine + eventMessage;
                    confirmationMessage = confirmationMessage + Environment.NewLine + CONFIRMATION_CONTINUE;

                }

                // Declining stops the whole deletion.
                if (!mMessageService.ShowMessageConfirmation(confirmationMessage))
                    return;
            }



            // Collects the blocks that RecursiveAddChildBlocks gathers for each selected
            // connection block.
            List<IConnectionBlock> parentConnectionBlocks = new List<IConnectionBlock>();

            foreach (GoObject part in sel)
            {
                var connectionBlock = part as IConnectionBlock;
                if (connectionBlock != null)
                {
                    this.RecursiveAddChildBlocks(parentConnectionBlocks, connectionBlock);
                }
            }

            // Walks backwards so RemoveAt doesn't shift entries not yet visited; blocks the user
            // already selected need no extra confirmation.
            for (int i = parentConnectionBlocks.Count - 1; i >= 0; i--)
            {
                if (sel.Contains((GoObject)parentConnectionBlocks[i]))
                {
                    parentConnectionBlocks.RemoveAt(i);
                }
            }

            // Only blocks outside the selection trigger this prompt; on consent they join the
            // selection and are deleted with it.
            if (parentConnectionBlocks.Count > 0)
            {
                if (!
                    mMessageService.ShowMessageConfirmation(
                        "Deleting selected block will also delete its child blocks. Do you wish to continue?"))
                {
                    return;
                }

                foreach (var parent in parentConnectionBlocks)
                {
                    sel.Add((GoObject)parent);
                }
            }

            // A single link with before- or after-execution log text is enough for one
            // confirmation; the loop stops at the first.
            bool linksContainLogs = false;

            foreach (GoObject obj in sel)
            {
                AutomationLink link = obj as AutomationLink;
                if (link != null)
                {
                    if ((!string.IsNullOrEmpty(link.LogAfterExecution)) || (!string.IsNullOrEmpty(link.LogBeforeExecution)))
                    {
                        linksContainLogs = true;
                        break;
                    }
                }
            }

            if (linksContainLogs)
            {
                string message;

                // The singular wording is used when the selection holds exactly one object, which
                // is then that link.
                if (sel.Count == 1)
                {
                    message = "This link contains logging information.  Are you sure you want to delete?";
                }
                else
                {
                    message = "One or more selected links contain log information.  Are you sure you want to delete?";
                }

                if (!mMessageService.ShowMessageConfirmation(message))
                {
                    return;
                }
            }

            try
            {
                // Everything below runs only if the view allows deletion; a false result ends the
                // method silently.
                if (this.CanDeleteObjects())
                {
                    // ask every selected node if it can really be removed:

                    foreach (GoObject obj in sel)
                    {
                        // One block refusing removal cancels the whole deletion, before any
                        // notification has gone out.
                        IQueryBlockRemove queryBlockRemove = obj as IQueryBlockRemove;
                        if (queryBlockRemove != null && !queryBlockRemove.CanRemove())
                        {
                            return;
                        }
                    }


                    //Aggregate Links for full deletion, and prevent existing event count issues
                    //Links are harried from both ends by design.
                    //So be careful to include all of them in block deletion for save and restore
                    List<AutomationLink> links = new List<AutomationLink>();

                    // Maps each parent that implements IQueryRemoveChildren to the selected
                    // objects under it, so each parent is asked once about all its children. An
                    // object that is its own ParentNode is not grouped.
                    Hashtable removers = new Hashtable();

                    foreach (GoObject obj in sel)
                    {
                        IQueryRemoveChildren ichild = obj.ParentNode as IQueryRemoveChildren;
                        if ((ichild != null) && (ichild != obj))
                        {
                            List<GoObject> above =
                                removers[ichild] as List<GoObject>;
                            if (above == null)
                            {
                                above = new List<GoObject>();
                                removers.Add(ichild, above);
                            }
                            above.Add(obj);
                        }
                    }

                    // ask every parent if it can really remove all of the children
                    foreach (object parent in removers.Keys)
                    {
                        List<GoObject> kids = (List<GoObject>)removers[parent];
                        IQueryRemoveChildren itest = (IQueryRemoveChildren)parent;
                        // One refusing parent cancels the deletion.
                        if (!itest.CanRemoveChildren(kids.ToArray()))
                        {
                            return;
                        }
                    }

                    // now tell any GoNodes or GoLinks that they will be removed from the document
                    foreach (object o in sel)
                    {
                        // Links at both ends of every selected node are gathered once each. Every
                        // such link must be an AutomationLink, or the cast throws and the outer
                        // catch reports the error.
                        IGoNode node = o as IGoNode;

                        if (node != null)
                        {
                            foreach (IGoLink srcLink in node.SourceLinks)
                            {
                                AutomationLink adLink = (AutomationLink)srcLink;
                                if (!links.Contains(adLink)) links.Add(adLink);
                            }
                            foreach (IGoLink dstLink in node.DestinationLinks)
                            {
                                AutomationLink adLink = (AutomationLink)dstLink;
                                if (!links.Contains(adLink)) links.Add(adLink);
                            }
                        }

                        // A link selected on its own is gathered only when PortDisconnected has
                        // subscribers.
                        if (o is AutomationLink && PortDisconnected != null)
                        {   
                            AutomationLink link = o as AutomationLink;
                            if (!links.Contains(link)) links.Add(link);
                        }
                    }



                    foreach (var item in removers.Keys)
                    {
                        // The parents gathered above must also implement ICustomRemoveChild; each
                        // is told which children are going before any link is disconnected.
                        ICustomRemoveChild child = (ICustomRemoveChild)item;
                        List<GoObject> kids = (List<GoObject>)removers[item];
                        child.Removing(kids.ToArray());
                    }

                    foreach (AutomationLink item in links)
                    {                        
                        // IsRemoving is set before the events fire; each link raises one removal
                        // event and two disconnect events, one from each end's point of view.
                        item.IsRemoving = true;                            
                        OnLinkRemoved(item);
                        OnPortDisconnected(item, item.SourcePort, item.TargetPort, null);
                        OnPortDisconnected(item, item.TargetPort, item.SourcePort, null);
                    }


                    // A snapshot of the selection, so the loop doesn't depend on the selection
                    // while parts are removed.
                    var removalObjects = sel.ToList();

                    // The transaction is kept in the field mUndoTransaction, which finally clears
                    // on every path.
                    mUndoTransaction = mDesignerHost.CreateTransaction("Remove objects");
                    try
                    {
                        //Inner Try Catch for removing child objects
                        try
                        {
                            foreach (var part in removalObjects)
                            {
                                bool removed;
                                mDocument.Remove(part, out removed);
                                // A part the document refuses to remove cancels the transaction,
                                // clears IsRemoving on the gathered links and returns without
                                // calling base.DeleteSelection.
                                if(!removed)
                                {
                                    mUndoTransaction.Cancel();
                                    mUndoTransaction = null;
                                    foreach (AutomationLink removingLink in links)
                                    {
                                        removingLink.IsRemoving = false;
                                    }
                                    return;
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // This error is logged and the transaction cancelled but not rethrown,
                            // so base.DeleteSelection still runs below.
                            Diagnostic.TraceError(TraceCategory.AUTOMATION, "Error removing objects from automation document.  Cancelling Designer Transaction");
                            Diagnostic.PublishException(ex);
                            mUndoTransaction.Cancel();
                            mUndoTransaction = null;
                        }
                    }
                    finally
                    {
                        // Commits only when every part was removed without error.
                        if (mUndoTransaction != null)
                        {
                            mUndoTransaction.Commit();
                        }
                        mUndoTransaction = null;
                    }

                    // now really remove the selected objects
                    base.DeleteSelection(sel);

                    // avoids a designer hang after deleting a block
                    if (mSelectionService != null)
                    {
                        mSelectionService.SetSelectedComponents(new[] { mAutomator });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from any step above, cast failures included, are published and shown to
                // the user instead of being thrown.
                Diagnostic.PublishException(ex);
                mMessageService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// UnGroups the current selection
        /// </summary>
        public void UnGroupSubGraph()
        {
            // Works on the group that contains the primary selection, not on a selected group
            // itself; without such a group nothing happens.
            if (Selection.Primary == null)
                return;

            var group = Selection.Primary.Parent as Group;
            if (group == null)
                return;

            DesignerTransaction designTransaction = mDesignerHost.CreateTransaction("Ungroup");
            try
            {
                // The group leaves its site's container first, Group.Ungroup then handles its
                // members, and the group finally leaves the document, all inside one transaction.
                group.Site.Container.Remove(group);
                Group.Ungroup(group, this);
                mDocument.Remove(group);
            }
            catch
            {
                if (designTransaction != null)
                {
                    designTransaction.Cancel();
                    designTransaction = null;
                }
                throw;
            }
            finally
            {
                if (designTransaction != null)
                {
                    designTransaction.Commit();
                }
            }
        }

        /// <summary>
        /// Collapse all primary views on connection blocks
        /// </summary>
        public void CollapseBlocks()
        {
            // Each top-level document object goes through the ExpandBlocks(object, bool) overload
            // with false. An exception cancels the transaction and is not rethrown, so the call
            // returns normally.
            DesignerTransaction transaction = mDesignerHost.CreateTransaction("Collapse all blocks");
            try
            {
                foreach (object part in ((AutomationDocument)Document).Objects)
                {
                    this.ExpandBlocks(part, false);
                }
            }
            catch
            {
                transaction.Cancel();
                transaction = null;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Expand all primary views on connection blocks
        /// </summary>
        public void ExpandBlocks()
        {
            // Same as CollapseBlocks but passes true; an exception likewise cancels the
            // transaction without being rethrown.
            DesignerTransaction transaction = mDesignerHost.CreateTransaction("Expand all blocks");
            try
            {
                foreach (object part in ((AutomationDocument)Document).Objects)
                {
                    this.ExpandBlocks(part, true);
                }
            }
            catch
            {
                transaction.Cancel();
                transaction = null;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Commit();
                }
            }
        }
 
        /// <summary>
        /// Makes a subgraph containing the current selection
        /// </summary>
        public void MakeSelectionSubGraph()
        {
            // Nothing selected, or a lone subgraph, is refused with an error message.
            if (this.Selection.Count == 0)
            {
                mMessageService.ShowError("Must have at least one object selected to make a group.");
                return;
            }

            if (this.Selection.Count == 1 && this.Selection.First is GoSubGraph)
            {
                mMessageService.ShowError("Cannot group a single group.");
                return;
            }

			GoSubGraph potentialParent = null;
			// The array is copied before the selection is cleared, since the objects are still
			// needed after Clear.
			var selectedObjects = Selection.CopyArray();

			// The check may set potentialParent to a subgraph that already holds the objects; a
			// false result leaves the selection unchanged.
			if (!mDocument.ObjectsAreValidForSubGraph(selectedObjects, ref potentialParent, true))
			{
				return;
			}

			Selection.Clear();

			// The new group gets the document's subgraph look and a fresh PartID before the
			// objects move into it.
			var group = new Group(mDocument);
			mDocument.InitSubGraphVisualProperties(group);
			group.PartID = mDocument.GetNextPartID();
            mDocument.AddObjectsToSubGraph( group, selectedObjects );

            // Nested inside the existing parent subgraph if there is one, otherwise added at the
            // document's top level.
            if (potentialParent != null)
            {
                potentialParent.Add( group );
            }
            else
            {
                mDocument.AddObject( group );
            }
		}

        /// <summary>
        /// Zooms the view by 10%
        /// </summary>
        public void ZoomIn()
        {
            // Divides by 0.9 and rounds to two decimals: 1.0 becomes 1.11, then 1.23. At small
            // scales rounding can return the same value, e.g. 0.04 / 0.9 = 0.044 rounds to 0.04,
            // so 0.01 is added to keep zooming in.
            float newScale = (float) (Math.Round(this.DocScale/0.9f*100)/100);
            if (newScale < 1 && newScale == this.DocScale)
            {
                newScale += 0.01f;
            }

            this.DocScale = newScale;
        }

        /// <summary>
        /// Zooms out the view by 10%
        /// </summary>
        public void ZoomOut()
        {
            // Multiplies by 0.9 and rounds to two decimals: 1.0 becomes 0.9, then 0.81, then 0.73.
            // At 0.01 the product 0.009 rounds back to 0.01, so zooming out stops there.
            float newScale = (float)(Math.Round(this.DocScale * 0.9f * 100)/ 100);
            this.DocScale = newScale;
        }

        /// <summary>
        /// Zooms the view to 100%
        /// </summary>
		public void RestoreSize()
		{
			// Sets the scale to exactly 1 regardless of the current zoom.
			this.DocScale = 1.0f;
		}

        /// <summary>
        /// Adds a comment at the specified point
        /// </summary>
        /// <param name="location">The Point relative to the display control surface where the comment should be added</param>
        public CommentBlock AddComment(Point location)
        {
            // The add and the start of editing share one transaction.
            DesignerTransaction transaction = mDesignerHost.CreateTransaction("Add Comment");
            try
            {
                // The location is in view coordinates and is converted to document coordinates
                // first; the comment starts with placeholder text.
                CommentBlock newComment = (CommentBlock)AddComment("Enter Comment Here", this.ConvertViewToDoc(location));

                // start editing it
                newComment.DoBeginEdit(this);
                return newComment;
            }
            catch
            {
                // On any failure the transaction is cancelled and null is returned instead of the
                // exception being thrown.
                transaction.Cancel();
                transaction = null;
                return null;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Adds a comment to the specified point
        /// </summary>
        /// <param name="comment">The comment to add to the document</param>
        /// <param name="docPoint">A PointF containing the document to add the comment</param>
        public ICommentBlock AddComment(string comment, PointF docPoint)
        {
            // Opens no transaction of its own; callers such as the supporting-member loops and
            // AddComment(Point) provide one.
            var comm = new CommentBlock(mDocument, mAutomationThemeService);
            comm.Text = comment;
            comm.Shadowed = false;
            // Non-shadowed and re-anchorable; positioned at the document point and given the next
            // PartID before it enters the document.
            comm.Reanchorable = true;
            comm.Position = docPoint;
            comm.PartID = mDocument.GetNextPartID();
            mDocument.AddObject(comm);

            return comm;
        }
    }
}
