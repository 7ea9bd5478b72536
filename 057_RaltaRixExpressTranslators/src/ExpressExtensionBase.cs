/*
 * Gives an adapter control a script-facing NativeControl object that forwards calls to whichever
 * virtual target the control currently has. Initialize must run first. It requires the component
 * to be a Control, creates the NativeControl wrapper without a target, hooks the control's Created
 * and Destroyed events, and pushes the current target in. After that, every creation or
 * destruction pushes the target again. CreateInstance and GetRemoteType create wrappers for new
 * remote objects on the control's target, PreInvoke can block until the control exists, and
 * Dispose removes the event hooks and disposes the wrapper.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;
using Torrovio.Remoting.ExpressTranslators;
using System;
using System.ComponentModel;

namespace RaltaRix.ExpressTranslators
{
    public class ExpressExtensionBase : ExtensionBase, IInvokable, IDisposable
    {
        #region Public Properties

        /// <summary>
        /// Reference to the netive control for the remote object
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Friend)]
        public dynamic NativeControl
        {
            get;
            private set;
        }

        /// <summary>
        /// Reference to the control (this will be our target in the end too)
        /// </summary>
        public Control Control
        {
            get; private set;
        }

        protected bool AutoWaitForCreate
        {
            // Defaults to true, so PreInvoke waits for the control to be created unless a subclass
            // turns it off.
            get; set;
        } = true;

        #endregion
        
        #region Initialize and Constructor

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            // The cast must succeed because the target lookups, event hooks and waits in this
            // class all go through Control.
            Control = component as Control;
            if (Control == null)
            {
                throw new ApplicationException("Express Extensions can only be used by Adapter Controls.  Component Type: '" + component.GetType().FullName + " is not valid.");
            }

            //Create a base object to start - we need this to attach targets after creation
            NativeControl = new TranslatorObject(null);

            // The NativeControl wrapper is kept across target changes: each refresh only calls
            // SetTarget on it, so script references to NativeControl stay valid.
            Control.Created += Control_Created;
            Control.Destroyed += Control_Destroyed;
            RefreshTarget();
        }
        
        #endregion
        #region Public Methods

        /// <summary>
        /// Invokes the wait for create method on the control
        /// </summary>
        /// <returns></returns>
        protected bool WaitForCreate()
        {
            return Control.WaitForCreate();
        }

        /// <summary>
        /// Invokes the wait for create method with milli-second timeout value
        /// </summary>
        /// <param name="milliseconds">duration to wait before returning</param>
        /// <returns><true>if the control is created</true> <false>if the wait ends before control is created</false></returns>
        protected bool WaitForCreate(int milliseconds)
        {
            return Control.WaitForCreate(milliseconds);
        }

        /// <summary>
        /// Creates an instance of an object on the remote instance
        /// </summary>
        /// <param name="typeName">Remote Type Name</param>
        /// <param name="paramArray">Paramters to pass to the remote constructor</param>
        /// <returns></returns>
        protected object CreateInstance(string typeName, params object[] paramArray)
        {
            // Returns null instead of throwing when the control's target is missing or is not a
            // VirtualControl.
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException("typeName");
            }

            var target = Control.Target as VirtualControl;
            if (target == null)
            {
                return null;
            }

            // Arguments go through the same conversion as translator calls, so wrappers are sent
            // as references and other reference values are rejected. The result wraps the new
            // remote object, with its own handle, on this target.
            var objInfos = BaseTranslatorObject.CreateObjectInfoParams(paramArray);

            var returnInfo = target.CreateRemoteInstance(typeName, objInfos);

            var objInfo = ReturnInfo.Validate(returnInfo);

            return new TranslatorObject(target, objInfo);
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

            var target = Control.Target as VirtualControl;
            if (target == null)
            {
                return null;
            }

            // ReSharper disable once AssignNullToNotNullAttribute
            var objInfos = BaseTranslatorObject.CreateObjectInfoParams(new object[] { typeName });

            // The lookup is a remote method call named GetRemoteType on the control's own object,
            // with the type name as its only argument; the returned ObjectInfo becomes a new
            // wrapper.
            var returnInfo = target.InvokeMethod(target.Uri.ObjectId, "GetRemoteType", objInfos);

            var objInfo = ReturnInfo.Validate(returnInfo);

            return new TranslatorObject(target, objInfo);
        }

        #endregion

        #region Event Handlers

        //Actual targets can change on reinitialisation
        private void Control_Destroyed(object sender, ControlDestroyedEventArgs e)
        {
            // Both events run the same refresh, so the wrapper follows whatever Control.Target is
            // after the change.
            RefreshTarget();
        }

        private void Control_Created(object sender, EventArgs e)
        {
            RefreshTarget();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Push the target into the NativeControl interface so it can communicate
        /// </summary>
        private void RefreshTarget()
        {
            // A VirtualControl target and a VirtualControlContainer target each go to the matching
            // SetTarget overload; a target of neither kind leaves the wrapper's target unchanged.
            if (Control.Target is VirtualControl)
            {
                var target = Control.Target as VirtualControl;
                if (target == null)
                {
                    var eTarget = Control.Target as ExpressTargetBase;
                    // ReSharper disable once AssignNullToNotNullAttribute
                    target = eTarget?.ParentTarget as VirtualControl;
                }

                ((BaseTranslatorObject)NativeControl).SetTarget(target);
            }

            if (Control.Target is VirtualControlContainer)
            {
                var target = Control.Target as VirtualControlContainer;
                if (target == null)
                {
                    var eTarget = Control.Target as ExpressTargetContainerBase;
                    target = eTarget;
                }
                ((BaseTranslatorObject)NativeControl).SetTarget(target);
            }
        }

        #endregion

        #region IInvokable Members
        public void PreInvoke()
        {
            // With AutoWaitForCreate on, each invocation first waits for the control to be
            // created; the wait's boolean result is not checked.
            if (AutoWaitForCreate)
            {
                WaitForCreate();
            }
        }
        #endregion
        #region IDisposable Members

        private bool mDisposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The cleanup runs once, and only when disposing is true. The wrapper is disposed and
            // cleared, then the event handlers are removed so the control no longer calls
            // RefreshTarget on a disposed wrapper.
            if (!mDisposed)
            {
                if (disposing)
                {
                    if (NativeControl is IDisposable)
                    {
                        ((IDisposable)NativeControl).Dispose();
                        NativeControl = null;
                    }

                    if (Control != null)
                    {
                        Control.Created -= Control_Created;
                        Control.Destroyed -= Control_Destroyed;
                        Control = null;
                    }
                }
            }
            mDisposed = true;
        }

        #endregion
    }
}
