/*
 * Represents a Java window as a virtual control container. The factory creates it, initializes it
 * and then calls SetIPCHwnd. That call points the container's invoke manager at the Java broker
 * thread window. Creating a child target resets the process idle state with a hierarchy change.
 * Focus changes are relayed as the Windows window focus events. A lost focus raises one
 * form-lost-focus event carrying the time since focus was gained.
 */
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;
using System;
using System.ComponentModel;
using Torrovio.Remoting;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Targets;


namespace RaltaRix.Adapters.Java
{
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualControlContainerWindowDesigner,RaltaRix.Adapters.Virtual.Design","RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class JavaForm:VirtualControlContainer
    {
        public void SetIPCHwnd(IntPtr hwnd)
        {
            // The remote invocations made through this container's invoke manager are aimed at
            // this window handle.
            mContainerHelper.InvokeManager.WindowHandle = hwnd;
        }

        public override void OnTargetCreated(VirtualTargetEventArgs target)
        {
            base.OnTargetCreated(target);

            // Tells the process that the hierarchy changed, so idle-based matching starts again
            // after the new target.
            this.Process.ResetIdle(IdleChange.HierarchyChanged); // a target was created in the form
        }

        protected override void OnGotFocus(System.EventArgs args)
        {
            FireEvent(RaltaRix.Adapters.Windows.Window.GotFocusEvent, args);
        }

        protected override void OnLostFocus(System.EventArgs args)
        {
            FireEvent(RaltaRix.Adapters.Windows.Window.LostFocusEvent, args);
        }

        protected override void FireFormLostFocus()
        {
            //Fire a form lost focus event, however suppress multiple fires
            //of the event which may be caused by some OS windows repeatedly
            //receiving focus.
            if (mResetDuration == false)
            {
                // Tick counts are in milliseconds. For example, GotFocusTime 1000 and a current
                // count of 3500 give a duration of 2500.
                mDuration = Environment.TickCount - GotFocusTime;
                // While the flag is true, later lost-focus calls do nothing. Only code that clears
                // it lets the event fire again.
                mResetDuration = true;

                // The key is sent only when Control is an IMatchControl; otherwise null is sent.
                FireEvent(FormBase.FormLostFocusEvent, new FormLostFocusEventArgs(mDuration, "", Control is IMatchControl ? ((IMatchControl)Control).Key : null));
            }
        }
    }
}
