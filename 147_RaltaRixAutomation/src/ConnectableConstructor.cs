/*
 * Wraps a constructor as a connectable method whose output is a newly built object rather than a
 * method result. When the block is first created in the designer, Initialize names and creates a
 * TypeProxy component through the designer host, using CreateTypeProxy to make it a
 * ScopedTypeProxy for ConstructType, and stores the proxy's unique id in InstanceUniqueId. At run
 * time, DoWork runs its own version of the execution pipeline with no incoming instance, and
 * ExecuteInvoke builds the object and hands it to the proxy. DoCleanup destroys that proxy when
 * the block is cleaned up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design; 
using System.Reflection;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Reflection = System.Reflection;

namespace RaltaRix.Automation
{
    /// <summary>
    /// A <see cref="ConnectableMethod"/> derived type which encapsulates a constructor.  Note that along with it's method
    /// identifier (which determines which method within a class will be executed) this method wrapper can also have its
    /// constructor invoked through the services of an attached method factory.
    /// </summary>
    [RemoveWithBlock(true)]
    [ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.ConstructorBlock", "RaltaRix.Automation.Design")]
    public class ConnectableConstructor : ConnectableMethod, IAutomationObjectCleanup
    {
        /// <summary>
        /// Holds the type name until ConstructType resolves it; after that, the resolved type is
        /// what ConstructTypeName reports.
        /// </summary>
        private string mConstructTypeName = string.Empty;
        private Type mConstructType;

        #region PROPERTIES
        /// <summary>
        /// Overriden to return the string '.CreateInstance() Method'.
        /// </summary>
        public override string MemberDetails
        {
            get { return ".CreateInstance() Method"; }
            // Assignments are ignored; the text is fixed.
            set { }
        }

        /// <summary>
        /// Overriden to return the site name of the built instance if it is a component, otherwise an empty string.
        /// </summary>
        public override string InstanceName
        {
            get 
            { 
                // Passes null for the execution arguments, so the name comes from the instance
                // resolved outside any execution. An instance that is not a component gives an
                // empty string.
                object instance = this.GetInstance(null);
                if(instance is IComponent)
                    return ((IComponent)instance).Site.Name;
                return string.Empty; 
            }
        }

        public override string DisplayName
        {
            get { return "Create"; }
        }

        /// <summary>
        /// Overriden to return <b>true</b> in order to cause instance creation.
        /// </summary>
        public override bool IsTypeProxy
        {
            get { return true; }
        }

        /// <summary>
        /// The name of type that this constructor builds.
        /// </summary>
        public string ConstructTypeName
        {
            get
            {
                // Once the type is known, its FullName is returned, so a name set afterwards is
                // stored but not read back.
                if (mConstructType != null) return mConstructType.FullName;
                return mConstructTypeName;
            }
            set { mConstructTypeName = value; }
        }

        /// <summary>
        /// The type that this constructor builds instances for.  The type will be initialized on the first access.
        /// </summary>
        /// <exception cref="ServiceNotAvailableException">If the designer service <see cref="ITypeResolutionService"/>
        /// cannot be acquired.</exception>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Type ConstructType
        {
            get
            {
                if (mConstructType != null)
                    return mConstructType;
                // Resolution goes through the site's ITypeResolutionService, so the first read
                // needs a sited block that offers that service.
                ITypeResolutionService trs = Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
                if (trs == null) throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
                // A name that doesn't resolve leaves the field null, so each later access repeats
                // the lookup.
                mConstructType = trs.GetType(mConstructTypeName);
                return mConstructType;
            }
            set
            {
                mConstructType = value;
            }
        }

        /// <summary>
        /// The constructor info for this constructor.  Wraps the call to <see cref="ConnectableMethod.MemberInfo"/>.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ConstructorInfo ConstructorInfo
        {
            get
            {
                // Null whenever MemberInfo is not a ConstructorInfo.
                return (MemberInfo) as ConstructorInfo;
            }
        }
        #endregion

        #region OVERRIDES
        /// <summary>
        /// Overriden in order to seed the instance which will be used for invocation.  Initializes the <see cref="ConnectableHost.InstanceUniqueId"/> property
        /// which is used to support throughput.
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <param name="initialCreate"></param>
        /// <exception cref="ServiceNotAvailableException">If the designer host service cannot be acquired.</exception>
        protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            base.Initialize(serviceProvider, initialCreate);
            // Set on every initialization, before the initialCreate check, so loaded and newly
            // created blocks alike skip key-container scoping in DoWork.
            Contextless = true; // constructors can never be scoped.  they actually generate a scope proxy.
            if (initialCreate)
            {
                IDesignerHost dh = Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (dh == null) throw new ServiceNotAvailableException(typeof(IDesignerHost));
                INamingService ns = Site.GetService(typeof(INamingService)) as INamingService;
                if (ns == null) throw new ServiceNotAvailableException(typeof(INamingService));
                // The proxy's base name is "new" plus the short type name, for example newWidget
                // for a type Widget, and CreateName also receives the container. Reading
                // ConstructType.Name here forces the type lookup, so the type must resolve by this
                // point.
                string name = ns.CreateName(Site.Container, "new" + ConstructType.Name);
                TypeProxy proxy =
                    DesignerHostHelper.CreateComponent(dh, typeof (TypeProxy), name, CreateTypeProxy, null) as
                    TypeProxy;
                // Recording the proxy's unique id in InstanceUniqueId is what ties this block to
                // the proxy it has just created.
                InstanceUniqueId = ExtendedProperty.GetUniqueId(proxy);
            }
        }

        /// <summary>
        /// See <see cref="CreateComponentCallback"/>.  Used to create a <see cref="ScopedTypeProxy"/> which will wrap the new instance
        /// build by this constructor.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="callbackInfo"></param>
        /// <returns></returns>
        protected IComponent CreateTypeProxy(Type type, object[] callbackInfo)
        {
            // The callback only builds proxies; asked for any other type, it returns null.
            if(type != typeof(TypeProxy)) return null;
            return new ScopedTypeProxy(ConstructType);
        }

        /// <summary>
        /// Called to actually do invocation.  Instead of calling the method identifier represented by <see cref="ConnectableMethod.MemberInfo"/>, it
        /// instead constructs an instance of the type identified by <see cref="ConstructType"/> from the constructor represented by the <see cref="ConstructorInfo"/>
        /// property.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="parameters"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        protected override object ExecuteInvoke(object instance, object[] parameters, ExecutionEventArgs e)
        {
            object result = null;
            // Value types are built with Activator.CreateInstance, which gives the default value
            // and ignores the pulled parameters. Reference types go through the wrapped
            // ConstructorInfo using those parameters.
            if (ConstructType.IsValueType)
            {
                result = Activator.CreateInstance(ConstructType);
            }
            else
            {
                result = ConstructorInfo.Invoke(parameters);
            }
            object oInstance = GetInstance(e);  // initialized by the init call.
            // The new object is handed to the proxy only when the resolved instance is a
            // TypeProxy; the result is returned either way.
            if (oInstance is TypeProxy)  // initialized by the design environment create call, see init.
                ((TypeProxy)oInstance).SetInstance(result);
            return result;
        }

        /// <summary>
        /// Overridden in order to circumvent key processing for the 'scoped' type proxy.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="executionArgs"></param>
        /// <exception cref="KeyNotFoundException">Only thrown iff
        /// <see cref="ConnectableHost.ExceptionsHandled"/> is set to <b>false</b>, otherwise, the exception is caught and
        /// redirected to the method <see cref="ConnectableHost.OnExceptionThrown"/>.</exception>
        public override void DoWork(object sender, ExecutionEventArgs executionArgs)
        {
            Fixup(ServiceProvider);
            ConnectableHost.ConnectRuntimeLinks(this);
            FireInvoking(executionArgs);
            // The key container is captured before any scoping update, and this captured container
            // is the one later used to look up the context key.
            KeyContainer keyContainer = executionArgs.KeyContainer;
            // This block is normally skipped because Initialize sets Contextless. If a missing key
            // is caught while ExceptionsHandled is set, the error handler runs and execution ends
            // here, before any data is pulled or any completion event fires.
            if (!Contextless)
            {
                try
                {
                    ConnectableHost.UpdateKeyContainer(this, executionArgs);
                }
                catch (KeyNotFoundException exc)
                {
                    if (!ExceptionsHandled) 
                        throw;
                    OnExceptionThrown(executionArgs, exc);
                    return;
                }
            }
            Hashtable pulledData = ConnectableHost.PullData(this, executionArgs);
            object instance = null;   // no instances passed in.
            Hashtable pushedData = new Hashtable();
            // Every connected output gets an entry, null by default, so the pushed table has a key
            // for each output even when DoCustomWork sets nothing.
            foreach (string name in mConnectedOutputNames)
            {
                pushedData.Add(name, null);
            }

            DoCustomWork(instance, pulledData, pushedData, executionArgs);

            // value push portion of cb, if we need to save value read in while doing runtime
            //  value push will be valid until this cb 'releases' instance.
            object key;
            // Stored values are keyed by the context key when the block has a context and by
            // session id otherwise, so concurrent sessions keep separate values.
            if (mHasContext)
            {
                key = keyContainer.GetKeyForContextId(CloneContextId);
            }
            else
            {
                key = executionArgs.SessionId;
            }
            // put the pushed values in the key dependent hash table for gets.
            lock (mValuesFromKey)
            {
                // The table itself is stored, not a copy, so entries added to pushedData further
                // down also become visible through mValuesFromKey.
                mValuesFromKey[key] = pushedData;
            }

            // Handle the pushed data and fire any decision links
            ICollection<Links.EventLink> decisionLinksToFire = null;
            // With pushing disabled, nothing is pushed and no decision links are collected.
            if (!mPushingDisabled)
            {
                ConnectableHost.PushValues(this, pushedData, executionArgs);  // push the output values

                // 4. Check for event links that meet criteria...interogated by name.  for deconstruct->constructors --> primitive fittings.
                decisionLinksToFire = ConnectableHost.GetDecisionLinksToFire(this, executionArgs);
            }

            // check for debugger present.  if here then there may be data in the phash that's not in
            // the pushed hash.  the phash data gets added to the keyed dependent values done above so we need
            // to fill out the pushed values hash with this data
            if(Debugger != null && Debugger.IsAttached)
            {
                foreach(string pulledKey in pulledData.Keys)
                    if(!pushedData.ContainsKey(pulledKey))
                        pushedData[pulledKey] = pulledData[pulledKey];
            }

            // Trim out unmapped scopings
            if (!Contextless)
                executionArgs.KeyContainer = executionArgs.KeyContainer;  // write access to get filter

            FireInvoked(executionArgs);

            // Check for complete or error links.
            ICustomCompleteEvents cce = executionArgs.CustomCompleteEvents;
            // The custom complete events are taken off the arguments before any link fires, so
            // links executed from here don't receive them.
            executionArgs.CustomCompleteEvents = null; // dont pass up and get lost

            // If custom complete events then we need to defer directly path generated
            //  decision links until after custom events are done.
            if (decisionLinksToFire != null && cce == null)
            {
                // Decision links fire directly only when there are no custom complete events;
                // otherwise they are handed to FireBeforeCompleteEvents. The overall order is
                // Invoked, then the decision links or before-complete events, then Complete, then
                // the after-complete events.
                foreach (Links.EventLink link in decisionLinksToFire)
                    link.Execute(this, executionArgs);
            }
            // Fire event fitting complete groups,
            if (cce != null)
                cce.FireBeforeCompleteEvents(this, executionArgs, decisionLinksToFire, this);

            // Fire Method Complete event
            FireComplete(executionArgs);
            if (cce != null)
                cce.FireAfterCompleteEvents(this, executionArgs);
        }
        #endregion

        #region IAutomationObjectCleanup intf
        /// <summary>
        /// Implements the <see cref="IAutomationObjectCleanup"/> interface.  This will destroy the instance
        /// which was built, if any, for example, by this constructor instance.  Often, the user will directly
        /// dispose of the object being built, but in the cases where they don't, this instance will do it for them.
        /// </summary>
        public void DoCleanup()
        {
            // A null instance means nothing has been built yet. Otherwise the instance is
            // destroyed through the designer host, which needs an IComponent, so any other kind of
            // instance makes the cast throw.
            object x = GetInstance(null /*doesn't depend on scoping as this is design time*/);
            if (x == null)
                return; // no object built yet
            IDesignerHost dh = Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (dh == null) throw new ServiceNotAvailableException(typeof(IDesignerHost));
            dh.DestroyComponent((IComponent)x);
        }
        #endregion
    }
}
