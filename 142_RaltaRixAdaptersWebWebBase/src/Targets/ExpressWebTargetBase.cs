/*
 * Links a virtual HTML element to a remote translator channel, with all remote work going through
 * the dynamic NativeControl, a TranslatorObject that wraps either this instance or a supplied
 * virtual control. The Create*Event methods serialize an argument object to JSON and pass it to
 * the three-string CreateEvent overload with a category name. They then turn the JSON reply into a
 * translator object, and on any failure they trace the error and return null. CreateInstance,
 * CreateInstanceOfType and GetRemoteType pack arguments into ObjectInfo lists, validate the
 * ReturnInfo reply and wrap it. Attach must run before OnSubscribe fires, and native events reach
 * subclasses through OnEventFired.
 */
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    using Newtonsoft.Json;
    using RaltaRix.Adapters.ExpressTranslators;
    using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
    using RaltaRix.Diagnostics;
    using RaltaRix.ExpressTranslators;
    using Torrovio.Exceptions;
    using Torrovio.Remoting.ExpressTranslators;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Text.Json;

    public class ExpressWebTargetBase : VirtualHtmlElementTarget, IExpressTranslatorBase
    {
        /// <summary>
        /// Category names passed as the first argument of CreateEvent; the Create*Event methods
        /// differ only in which of these they pass.
        /// </summary>
        private const string EVENT = "Event";
        private const string CLIPBOARD_EVENT = "ClipBoard";
        private const string FOCUS_EVENT = "Focus";
        private const string KEYBOARD_EVENT = "KeyBoard";
        private const string MOUSE_EVENT = "Mouse";
        private const string POINTER_EVENT = "Pointer";
        private const string STORAGE_EVENT = "Storage";
        private const string UI_EVENT = "UI";
        private const string WHEEL_EVENT = "Wheel";

        #region Constructors

        /// <summary>
        /// Only this constructor hooks EventFired, so OnEventFired is raised only for targets built
        /// without an explicit virtual control.
        /// </summary>
        public ExpressWebTargetBase()
        {
            this.NativeControl = new TranslatorObject(this);

            ((TranslatorObject)this.NativeControl).EventFired += NativeControl_EventFired;
        }

        /// <summary>
        /// NativeControl wraps the given target instead of this, and no EventFired handler is
        /// attached here.
        /// </summary>
        public ExpressWebTargetBase(IExpressVirtualControl target)
        {
            this.NativeControl = new TranslatorObject(target);
        }

        #endregion Constructors

        #region IExpressTranslatorBase Members

        /// <summary>
        /// Get-only, so it is fixed by the constructor; members called on it, such as Subscribe,
        /// are bound at run time.
        /// </summary>
        public dynamic NativeControl
        {
            get;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Builds a designer type name from the most specific target interface, e.g. IButtonTarget
        /// loses "I" and then "Target" to give "Button", producing
        /// "RaltaRix.Adapters.Web.WebBase.Design.VirtualButtonDesigner,
        /// RaltaRix.Adapters.Web.WebBase.Design". It returns true whenever it returns, and throws
        /// when no IHtmlElementTarget interface is found.
        /// </summary>
        public bool TryGetTargetDesignerTypeName(out string typeName)
        {
            var targetInterface = this.GetTargetInterface(this);
            if (targetInterface == null)
            {
                throw new System.ApplicationException("Could not find a target interface implemented by the target object.");
            }

            typeName = null;
            if (targetInterface.Name.StartsWith("I"))
            {
                typeName = targetInterface.Name.Remove(0, 1);
            }

            if (typeName.EndsWith("Target"))
            {
                typeName = typeName.Remove(typeName.Length - "Target".Length);
            }
            typeName = "RaltaRix.Adapters.Web.WebBase.Design.Virtual" + typeName + "Designer, RaltaRix.Adapters.Web.WebBase.Design";

            return true;
        }

        public void Subscribe(string eventName)
        {
            this.NativeControl.Subscribe(eventName);
        }

        /// <summary>
        /// Null or unserializable args still produce a call with empty markup; the result is null
        /// when the reply is empty or does not validate.
        /// </summary>
        public dynamic CreateEvent(string eventType, dynamic args)
        {
            string markup = SerializeEventArgs(args);

            string jEventData = CreateEvent(EVENT, eventType, markup);
            return GetEventObjectData(jEventData);
        }

        public dynamic CreateClipBoardEvent(string eventType, dynamic args)
        {
            string markup = SerializeEventArgs(args);

            string jEventData = CreateEvent(CLIPBOARD_EVENT, eventType, markup);
            return GetEventObjectData(jEventData);
        }

        public dynamic CreateFocusEvent(string eventType, dynamic args)
        {
            string markup = SerializeEventArgs(args);

            string jEventData = CreateEvent(FOCUS_EVENT, eventType, markup);
            return GetEventObjectData(jEventData);
        }

        public dynamic CreateKeyBoardEvent(string eventType, dynamic args)
        {
            string markup = SerializeEventArgs(args);

            string jEventData = CreateEvent(KEYBOARD_EVENT, eventType, markup);
            return GetEventObjectData(jEventData);
        }

        public dynamic CreateMouseEvent(string eventType, dynamic args)
        {
            string markup = SerializeEventArgs(args);

            string jEventData = CreateEvent(MOUSE_EVENT, eventType, markup);
            return GetEventObjectData(jEventData);
        }

        public dynamic CreatePointerEvent(string eventType, dynamic args)
        {
            string markup = SerializeEventArgs(args);

            string jEventData = CreateEvent(POINTER_EVENT, eventType, markup);
            return GetEventObjectData(jEventData);
        }

        public dynamic CreateStorageEvent(string eventType, dynamic args)
        {
            string markup = SerializeEventArgs(args);

            string jEventData = CreateEvent(STORAGE_EVENT, eventType, markup);
            return GetEventObjectData(jEventData);
        }

        public dynamic CreateUiEvent(string eventType, dynamic args)
        {
            string markup = SerializeEventArgs(args);

            string jEventData = CreateEvent(UI_EVENT, eventType, markup);
            return GetEventObjectData(jEventData);
        }

        public dynamic CreateWheelEvent(string eventType, dynamic args)
        {
            string markup = SerializeEventArgs(args);

            string jEventData = CreateEvent(WHEEL_EVENT, eventType, markup);
            return GetEventObjectData(jEventData);
        }

        /// <summary>
        /// base.Attach runs first so that Site and IsAttached reflect the new attachment. In design
        /// mode the control must be a ControlBase, otherwise ApplicationException is thrown.
        /// OnSubscribe is only called once IsAttached is true.
        /// </summary>
        public override void Attach(IControl control)
        {
            base.Attach(control);

            if (this.Site.DesignMode)
            {
                var controlBase = control as ControlBase;
                if (controlBase is null)
                {
                    throw new System.ApplicationException("Control is not of type ControlBase");
                }

                // Records the concrete runtime type (a subclass, if any) as the connector type.
                controlBase.UIConnectorType = this.GetType().FullName;
            }

            if (this.IsAttached)
            {
                this.OnSubscribe();
            }
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Null or empty typeName throws. The arguments become ObjectInfo descriptors, the remote
        /// side creates the instance, and ReturnInfo.Validate checks the reply before it is wrapped
        /// in a TranslatorObject bound to this target.
        /// </summary>
        protected object CreateInstance(string typeName, params object[] paramArray)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            IEnumerable<ObjectInfo> paramTypes =
                BaseTranslatorObject.CreateObjectInfoParams(paramArray);

            ReturnInfo returnInfo = this.CreateRemoteInstance(typeName, paramTypes);
            ObjectInfo instanceInfo = ReturnInfo.Validate(returnInfo);
            return new TranslatorObject(this, instanceInfo);
        }

        /// <summary>
        /// Creates a new remote instance of the same native type as an existing translator object,
        /// which must be a BaseTranslatorObject whose Target is set; otherwise
        /// BaseApplicationException is thrown.
        /// </summary>
        protected object CreateInstanceOfType(object instance, params object[] paramArray)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            BaseTranslatorObject translatorObject = instance as BaseTranslatorObject;
            if (translatorObject == null)
            {
                throw new BaseApplicationException($"'{nameof(instance)}' must be of type 'BaseTranslatorObject'");
            }

            if (null == translatorObject.Target)
            {
                throw new BaseApplicationException("Translator object's Target is null");
            }

            string typeName = translatorObject.Target.NativeControlTypeName;
            return CreateInstance(typeName, paramArray);
        }

        /// <summary>
        /// Unlike CreateInstance, this also rejects whitespace-only names. It invokes
        /// "GetRemoteType" on this target's own remote object, identified by Uri.ObjectId, with the
        /// type name as the single argument.
        /// </summary>
        protected object GetRemoteType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            object[] args = new object[]
            {
                typeName
            };

            IEnumerable<ObjectInfo> paramTypes =
                BaseTranslatorObject.CreateObjectInfoParams(args);

            ReturnInfo returnInfo = this.InvokeMethod(this.Uri.ObjectId, "GetRemoteType", paramTypes);
            ObjectInfo remoteInfo = ReturnInfo.Validate(returnInfo);
            return new TranslatorObject(this, remoteInfo);
        }

        /// <summary>
        /// The default only writes a verbose trace; overrides add the real handling.
        /// </summary>
        protected virtual void OnEventFired(string eventName, object sender, object args)
        {
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                String.Format("{0}.{1} - Control: {2} Event: {3}", "ExpressTargetBase", nameof(OnEventFired), this.Name, eventName));
        }

        /// <summary>
        /// Hook called from Attach after attachment succeeds; it is empty by default.
        /// </summary>
        protected virtual void OnSubscribe()
        {
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Reorders the arguments, since the native event supplies sender first and OnEventFired
        /// expects the event name first.
        /// </summary>
        private void NativeControl_EventFired(object sender, string eventName, object args)
        {
            this.OnEventFired(eventName, sender, args);
        }

        /// <summary>
        /// Prefers an interface derived from IHtmlElementTarget over IHtmlElementTarget itself. The
        /// loop keeps the latest match but stops at the first derived one, so [IHtmlElementTarget,
        /// IButtonTarget] yields IButtonTarget. Only IHtmlElementTarget yields that interface, and
        /// no match yields null. The result can depend on the order GetInterfaces returns.
        /// </summary>
        private Type GetTargetInterface(IExpressTranslatorBase target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            Type targetInterface = null;
            Type[] targetInterfaces = target.GetType().GetInterfaces();
            foreach (var targeInterface in targetInterfaces)
            {
                if (typeof(IHtmlElementTarget).IsAssignableFrom(targeInterface))
                {
                    targetInterface = targeInterface;
                    if(targeInterface != typeof(IHtmlElementTarget))
                        break;
                }
            }

            return targetInterface;
        }

        /// <summary>
        /// Uses System.Text.Json, while replies are read with Newtonsoft.Json. Null args or a
        /// serialization failure leave the empty string, and a failure is traced and not rethrown.
        /// </summary>
        private string SerializeEventArgs(dynamic args)
        {
            string markup = string.Empty;

            try
            {
                if (args != null)
                {
                    markup = System.Text.Json.JsonSerializer.Serialize(args);
                }
            }
            catch (Exception exception)
            {
                Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, "ExpressWebTargetBase.SerializeEventArgs - Error occured while serializing Event arguments object. Message: " + exception.Message);
            }

            return markup;
        }

        /// <summary>
        /// An empty reply returns null without tracing. Otherwise the JSON is read as a ReturnInfo,
        /// validated, and converted by NativeControl into an event object, with any exception
        /// traced and turned into null.
        /// </summary>
        private dynamic GetEventObjectData(string jEventData)
        {
            dynamic eventData = null;

            if (!string.IsNullOrEmpty(jEventData))
            {
                try
                {
                    ReturnInfo returnInfo = JsonConvert.DeserializeObject<ReturnInfo>(jEventData);
                    ObjectInfo eventObjInfo = ReturnInfo.Validate(returnInfo);
                    // Validate may yield null for a valid reply without an object, in which case
                    // the result stays null.
                    if (eventObjInfo != null)
                    {
                        eventData = ((BaseTranslatorObject)this.NativeControl).ConvertObjectInfo(eventObjInfo);
                    }
                }
                catch (Exception exception)
                {
                    Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, "ExpressWebTargetBase.GetEventObjectData - Error occured while retrieving Event object from Identifier. Message: " + exception.Message);
                }
            }

            return eventData;
        }

        #endregion Private Methods
    }
}
