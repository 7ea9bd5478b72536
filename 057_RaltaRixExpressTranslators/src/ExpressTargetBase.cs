/*
 * Serves as the virtual-control target that script translators build on, paired with a
 * NativeControl wrapper that sends calls to the remote native control under this target's handle.
 * The default constructor wraps this target itself and routes every event the wrapper raises to
 * the overridable OnEventFired. Attach calls the base attach, records the connector type in design
 * mode, and then lets subclasses register events through OnSubscribe. CreateInstance,
 * CreateInstanceOfType and GetRemoteType create wrappers for further remote objects through this
 * target's own remote calls. TryGetTargetDesignerTypeName derives a designer type name from the
 * target interface the class implements.
 */
using RaltaRix.Adapters.Virtual.VirtualTargets;
using System;
using RaltaRix.Diagnostics;
using Torrovio;
using Torrovio.RaltaRix;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.Adapters.Targets;
using Torrovio.Remoting.ExpressTranslators;
using System.Reflection;
using RaltaRix.Adapters;
using Torrovio.Exceptions;

namespace RaltaRix.ExpressTranslators
{
    /// <summary>
    /// Base class for Express translator targets
    /// </summary>
    public class ExpressTargetBase : VirtualControl, IExpressTranslatorBase, ISensitiveControl
    {
        #region Constructors

        /// <summary>
        /// Default Consructor
        /// </summary>
        public ExpressTargetBase()
        {
            // ReSharper disable once DynamicLocalVariableNotCastedToExpectedType
            NativeControl = new TranslatorObject(this);

            ((TranslatorObject)NativeControl).EventFired += NativeControl_EventFired;
        }

        /// <summary>
        /// Only for internal uses, does not initialise the NativeControl Translator Object
        /// </summary>
        public ExpressTargetBase(IExpressVirtualControl target)
        {
            // Wraps the given target instead of this one and does not hook EventFired, so events
            // from this wrapper are not routed to OnEventFired.
            NativeControl = new TranslatorObject(target);
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Get the target designer type name for the UI.
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public bool TryGetTargetDesignerTypeName(out string typeName)
        {
            // The name is built in steps: drop the interface's leading I, drop a trailing Target,
            // and wrap the rest in the fixed designer namespace and suffix. For example,
            // IButtonTarget gives Button and then
            // RaltaRix.Adapters.Virtual.Design.VirtualButtonDesigner. The method throws when no
            // target interface is found and otherwise returns true.
            Type targetInter = GetTargetInterface(this);
            if (targetInter == null)
            {
                throw new ApplicationException("Could not find a target interface implemented by the target object.");
            }

            typeName = null;

            if (targetInter.Name.StartsWith("I"))
            {
                typeName = targetInter.Name.Remove(0, 1);
            }

            if (typeName.EndsWith("Target"))
            {
                typeName = typeName.Remove(typeName.Length - "Target".Length);
            }

            typeName = "RaltaRix.Adapters.Virtual.Design.Virtual" + typeName + "Designer";
            return true;
        }

        /// <summary>
        /// Reference to the native control interface.
        /// This will help you interact with the remote proxy object
        /// </summary>
        public dynamic NativeControl
        {
            // Set only in the constructors and typed as dynamic, so member calls on it are bound
            // at run time against the wrapper.
            get;
        }

        /// <summary>
        /// Controls handled by this target are not sensitive by default
        /// </summary>
        public virtual bool InherentlySensitive
        {
            get
            {
                // Returns a constant false; subclasses can override it for controls that are
                // sensitive by nature.
                return false;
            }
        }

        /// <summary>
        /// Translators need to override the attach call to extend the set of needed input properties.
        /// The remote target only passes a subset of information that will be used in initialisation and
        /// this attach function determines the remainder.
        /// </summary>
        /// <param name="control"></param>
        public override void Attach(IControl control)
        {
            //Attach sets the thread affinity - must be the first line in the method unless another InvokeJoin() is needed first after the base call
            base.Attach(control);

            // In design mode the control must be a ControlBase, which records this target's full
            // type name as its UI connector type; any other control makes Attach throw.
            if (Site.DesignMode)
            {
                ControlBase controlBase = control as ControlBase;

                if (controlBase == null)
                {
                    throw new ApplicationException("Control is not of type ControlBase");
                }

                controlBase.UIConnectorType = GetType().FullName;
            }

            // OnSubscribe runs only when the base attach left the target attached, so subclasses
            // register their events only against a live remote control.
            if (IsAttached)
            {
                //Subscribe to events since we are attached at event creation time
                //Fix for defect OSDNC-1270
                OnSubscribe();
            }
        }

        /// <summary>
        /// Method to subscribe to an event on the native control - this sets up a call from the Express Script to the remote controls - a callback will come through
        /// asynchronously with a payload. The event will be routed through to a local dynamic object in the form of "OnEventFired(sender object, args object)
        /// </summary>
        /// <param name="eventName">Event Name</param>
        public void Subscribe(string eventName)
        {
            // Bound at run time against the wrapper's Subscribe member.
            NativeControl.Subscribe(eventName);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Generic create instance method
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="paramArray"></param>
        /// <returns></returns>
        protected object CreateInstance(string typeName, params object[] paramArray)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException("typeName");
            }

            // ReSharper disable once AssignNullToNotNullAttribute
            var objInfos = BaseTranslatorObject.CreateObjectInfoParams(paramArray);

            // Uses the same conversion and validation as the extension's CreateInstance, but the
            // remote instance is created through this target itself and the new wrapper is bound
            // to it.
            var returnInfo = CreateRemoteInstance(typeName, objInfos);
            var objInfo = ReturnInfo.Validate(returnInfo);

            return new TranslatorObject(this, objInfo);
        }

        /// <summary>
        /// Special create instance method for use when passing a translator type to an instance argument of the registered nativecontrol type
        /// ie - pass in NativeControlObj2 when the registered instance is of type NativeControlObj1 (NCO2 derives from NOC1)
        /// This will work with VirtualControlContainer and VirtualControl only.
        /// when instance (registered instance) is of type VirutalControl - virtual control is always created - no special marshalling is needed.
        /// </summary>
        /// <param name="instance">registered native control instance (outer native control param)</param>
        /// <param name="paramArray"></param>
        /// <returns></returns>
        protected object CreateInstanceOfType(object instance, params object[] paramArray)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // Only the type of the given wrapper is used: its target's native type name picks the
            // remote type, and the new instance is made on this target with the given arguments.
            var bInstance = instance as BaseTranslatorObject;
            if (bInstance == null)
            {
                throw new BaseApplicationException("'instance' must be of type 'BaseTranslatorObject'");
            }

            if (bInstance.Target == null)
            {
                throw new BaseApplicationException("Translator object's Target is null");
            }

            var typeName = bInstance.Target.NativeControlTypeName;

            return CreateInstance(typeName, paramArray);
        }

        /// <summary>
        /// See: BaseTranslatorObject.GetRemoteType
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        protected object GetRemoteType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                throw new ArgumentNullException("typeName");
            }

            // ReSharper disable once AssignNullToNotNullAttribute
            var objInfos = BaseTranslatorObject.CreateObjectInfoParams(new object[] { typeName });

            // Calls the remote GetRemoteType method on this target's own object id with the type
            // name as the single argument, then wraps the validated result.
            var returnInfo = InvokeMethod(Uri.ObjectId, "GetRemoteType", objInfos);

            var objInfo = ReturnInfo.Validate(returnInfo);

            return new TranslatorObject(this, objInfo);
        }

        /// <summary>
        /// This event is called after a subscription has been made in a previous call to Subscribe(string eventName) and some aynchronous callback has been received.
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void OnEventFired(string eventName, dynamic sender, dynamic args)
        {
            // The base version only traces the control name and event name; subclasses override it
            // to act on events.
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS, $"{nameof(ExpressTargetBase)}.{nameof(OnEventFired)} - Control: {Name} Event: {eventName}");
        }

        /// <summary>
        /// This is an event hook for when a new subscription is made for an event - it registers a callback with the remote target target.
        /// This method is called directly after on attach event handler upon first attach (creation).  It is not called on reattach (ie after a reinitialise).
        /// All event subscriptions need to take place in this method or reattach will fail.  See also ExpressTranslatorsBase.OnEventFired()
        /// </summary>
        protected virtual void OnSubscribe() { }

        #endregion
        
        #region Subroutines

        /// <summary>
        /// Handler to catch all events sent back from the the native controls - all of these will be routed through OnEventFired()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventName"></param>
        /// <param name="args"></param>
        private void NativeControl_EventFired(dynamic sender, string eventName, dynamic args)
        {
            // Reorders the wrapper's sender, name and args callback into the name, sender and args
            // order of OnEventFired.
            OnEventFired(eventName, sender, args);
        }

        /// <summary>
        /// Get the target interface for the Analyer attribute to attach to the native control
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private Type GetTargetInterface(IExpressTranslatorBase target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            Type interfaceType = null;

            Type[] interfaces = target.GetType().GetInterfaces();
            if (interfaces != null && interfaces.Length > 0)
            {
                foreach (Type interfaceItem in interfaces)
                {
                    // Every interface assignable to IControlTarget is recorded, but the loop stops
                    // only at one that is not IControlTarget itself. A more specific target
                    // interface therefore wins, and IControlTarget is returned only when nothing
                    // more specific is implemented; with no match the result is null.
                    if (typeof(IControlTarget).IsAssignableFrom(interfaceItem))
                    {
                        interfaceType = interfaceItem;
                        if (interfaceItem != typeof(IControlTarget))
                        {
                            break;
                        }
                    }
                }
            }

            return interfaceType;
        }
        #endregion
    }
}
