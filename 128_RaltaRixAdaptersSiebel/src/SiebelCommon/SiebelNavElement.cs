/*
 * Presents a Siebel navigation element to adapter clients by forwarding to mVirtualInterface under
 * mObjectUri. Its one event, Navigating, is relayed lazily the same way as the list element's
 * events: the first local handler subscribes once to the virtual interface, and the callback
 * returns the Cancel value the handlers leave. NavStyle and Navigate look up the object window
 * before calling through. Custom window messages are opened as transport containers, and only
 * raise-event messages are parsed and handed back to the container for processing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Siebel;
using RaltaRix.Adapters.Siebel.SiebelOpenUI;
using RaltaRix.Adapters.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using Torrovio.Remoting.InvokeStructs;

namespace RaltaRix.Adapters.Siebel.SiebelCommon
{
	/// <summary>
	/// Designer types are named as assembly-qualified strings and resolved only when a designer
	/// host asks for them.
	/// </summary>
	[System.ComponentModel.Designer( "RaltaRix.Adapters.Siebel.Design.SiebelNavElementDesigner,RaltaRix.Adapters.Siebel.Design",
        "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class SiebelNavElement : SiebelObjectElement<IVirtualSiebelNavElement>, ISiebelNavElement
    {
        #region Events
        #region Navigating
        /// <summary>
        /// Key for Navigating handlers and its SubscribedEvents entry.
        /// </summary>
        private static readonly object NavigatingEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's Navigating callback with its data and caption; handlers
        /// can set Cancel.
        /// </summary>
        public event SiebelNavEventHandler Navigating
        {
            add
            {
                AddEventHandler( NavigatingEvent, value );
                // Only the first handler attaches the relay.
                if( !SubscribedEvents.Contains( NavigatingEvent ) )
                {
                    mVirtualInterface.Navigating +=
                        new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelNavEventHandler( NavigatingEventHandler );
                    SubscribedEvents.Add( NavigatingEvent );
                }
            }
            remove
            {
                RemoveEventHandler( NavigatingEvent, value );
                // Detaches after the last handler goes, and only if the relay was attached.
                if( !IsEventHandlerRegister( NavigatingEvent ) && SubscribedEvents.Contains( NavigatingEvent ) )
                {
                    // The virtual interface is left alone during container destruction; the entry
                    // is still removed.
                    if( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.Navigating -=
                            new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelNavEventHandler( NavigatingEventHandler );
                    }
                    SubscribedEvents.Remove( NavigatingEvent );
                }
            }
        }
        /// <summary>
        /// Wraps data and caption, fires to local handlers and returns their Cancel value.
        /// </summary>
        private bool NavigatingEventHandler( string data, string caption )
        {
            SiebelNavEventArgs args = new SiebelNavEventArgs( data, caption );
            FireEvent( NavigatingEvent, args );
            return args.Cancel;
        }
        #endregion
        #endregion



        #region IInitializeDynamicMembers  function
        public override void  InitializeDynamicMembers( IControl control )
        {
            //nothing to do
        }
        #endregion
		#region PIXIE IMPLEMENTATION
        /// <summary>
        /// Gets the navigation style of the corresponding control
        /// </summary>
        public SiebelNavStyle NavStyle
        {
            // Unlike the list element's defaults, a missing object window throws here.
            get
            {
                // start with object window
                IWindow objectWindow = ObjectWindow;
                if ( objectWindow != null )
                {
                    string nav = mVirtualInterface.GetNavStyle( ref mObjectUri);
                    // Parsing ignores case; a string that names no member throws
                    // ArgumentException, and null throws ArgumentNullException.
                    return ( SiebelNavStyle ) Enum.Parse( typeof( SiebelNavStyle ), nav, true );
                }
                else
                {
                    throw new Torrovio.Exceptions.BaseApplicationException( "Siebel NavStyle not determined, ObjectWindow is null" );
                }
            }
        }


		/// <summary>
		/// This method will navigate to the corresponding control
		/// </summary>
		public void Navigate(string data)
        {
           // Uses FindObjectWindow(true); with no window the request is dropped without error.
           IWindow window = this.FindObjectWindow( true );
		   if ( window != null )
		   {
                mVirtualInterface.Navigate( ref mObjectUri, data);
		   }
		}
		#endregion

        #region Protected Utilities
        /// <summary>
        /// Fires the Navigating event.
        /// </summary>
        /// <param name="args">Data to return to the requesting object about the 
        /// navigating event. Data passed back contains the caption of the 
        /// navigation link that has been fired.
        /// </param>
        protected void OnNavigating( SiebelNavEventArgs args )
        {
            // Fires straight to local handlers without going through mVirtualInterface; the caller
            // reads args.Cancel afterwards.
            FireEvent( NavigatingEvent, args );
        }
        #endregion

        #region Virtual Control

        /// <summary>
        /// Handles custom messages sent to this element's window.
        /// </summary>
        protected override void OnCustomMessageReceived( object sender, ref System.Windows.Forms.Message message )
		{
			InvokeTransportContainer container = VirtualControlContainerHelper.OpenTransportContainer( ref message);
			// Starts at None; ProcessMessage may change it through the ref parameter.
			IdleChange idleChange = IdleChange.None;

			object returnObject = null;
			// Only raise-event messages are parsed; any other message is opened and then ignored.
			if( container.MessageId == IPCTranslatorMessageId.RaiseEvent )
				{
					IRaiseEvent data = this.mContainer.ContainerHelper.InvokeManager.HandleParseRaiseEvent( container );
					returnObject = data;
				}

			// "return" the object to VirtualControl.
			if ( returnObject != null )
			{
				// Runs only when a raise-event message was parsed.
				mContainer.ContainerHelper.ProcessMessage( returnObject, false, container, ref idleChange );
			}                        
		}
		#endregion
	}
}
