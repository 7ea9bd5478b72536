/*
 * Wraps a Siebel Open UI navigation element as a target, forwarding reads and actions to the
 * IVirtualSiebelNavElement chosen at initialization, with the shared mObjectUri. The Navigating
 * event is bridged lazily: the interface callback is attached on the first subscription. Each
 * callback turns data and caption into SiebelNavEventArgs, runs subscribers through FireEvent and
 * returns args.Cancel. The last removal detaches the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.SiebelOpenUI.Controls;
using static RaltaRix.Adapters.Web.SiebelOpenUI.Controls.SiebelNavControl;
using RaltaRix.Adapters.Windows;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Design;
using RaltaRix.Design;
using System.ComponentModel;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Targets
{
    [Designer("RaltaRix.Adapters.Web.SiebelOpenUI.Design.SiebelOpenUINavTargetDesigner,RaltaRix.Adapters.Web.SiebelOpenUI.Design", typeof(ITargetDesigner))]

    //OpenUI Navigation Control target
    public class SiebelOpenUINavTarget : SiebelOpenUIHtmlTarget<IVirtualSiebelNavElement>
    {
       
        /// <summary>
        /// Gets if the target is a view child 
        /// </summary>
        public bool IsViewChild
        {
            // Read live from the interface on every access; nothing is cached.
            get { return mVirtualInterface.GetIsViewChild(ref mObjectUri); }
        }

        /// <summary>
        /// Gets Siebel Navigation style
        /// </summary>
        public SiebelNavStyle NavStyle
        {
            // Also read live on every access.
            get { return mVirtualInterface.GetSiebelNavStyle(ref mObjectUri); }
        }

        

        /// <summary>
        ///Start client side call/redirect/submit with cancel enabled
        /// </summary>
        /// <param name="mutexName">Mutex unique name string that is used by the helper method</param>
        public void StartNavCancel(string mutexName)
        {
            // The mutex name is passed through unchanged; how it is used is up to the interface.
            mVirtualInterface.StartNavCancel(ref mObjectUri, mutexName);
        }

        public IVirtualSiebelNavElement VirtualInterface
        {
            // Returns the same instance the target calls, or null if Initialize found no matching
            // control.
            get { return mVirtualInterface; }
        }
        #region Methods

        /// <summary>
        /// Navigates using the specified data.
        /// </summary>
        public void Navigate(string data)
        {
            // The data string is forwarded as given, without checking or reformatting.
            mVirtualInterface.Navigate(ref mObjectUri, data);
        }

        /// <summary>
        /// Subscribers see the data and caption reported by the interface; if none sets Cancel,
        /// false is returned.
        /// </summary>
        bool NavigatingEventHandler(string data, string caption)
        {
            SiebelNavEventArgs args = new SiebelNavEventArgs(data,caption);           
            FireEvent(NavigatingEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// Navigating Event for OpenUI navigation
        /// </summary>
        protected static readonly object NavigatingEvent = new object();
        public event SiebelNavEventHandler Navigating
        {
            add
            {
                AddEventHandler(NavigatingEvent, value);
                // Only the first subscription attaches the interface callback, so each navigation
                // fires each subscriber once.
                if (!SubscribedEvents.Contains(NavigatingEvent))
                {
                    mVirtualInterface.Navigating += new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelNavEventDelegate(NavigatingEventHandler);
                    SubscribedEvents.Add(NavigatingEvent);
                }
            }
            remove
            {
                RemoveEventHandler(NavigatingEvent, value);
                if (!IsEventHandlerRegister(NavigatingEvent) && SubscribedEvents.Contains(NavigatingEvent))
                {
                    // The teardown check goes through Document.Browser here. The key is still
                    // cleared when detaching is skipped, so a later subscription attaches again.
                    if (!Document.Browser.IsDestroying)
                    {
                        // A new delegate over the same method and instance compares equal, so it
                        // removes the callback attached earlier.
                        mVirtualInterface.Navigating -=
                            new RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces.SiebelNavEventDelegate(NavigatingEventHandler);
                    }
                    SubscribedEvents.Remove(NavigatingEvent);
                }
            }
            
        }

        #endregion
    }
}
