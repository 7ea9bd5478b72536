using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using RaltaRix.Diagnostics;
using Microsoft.Win32;
using RaltaRix.Design;

namespace RaltaRix.Controls
{
	#region Enumeration Classes

	#endregion
	#region Delegates

	#endregion

	/// <summary>
	///This class is an extension of <see cref="System.Windows.Forms.RichTextBox"/> control. <see cref="System.Windows.Forms.RichTextBox"/> control subscribes to the
	///<see cref="SystemEvents.UserPreferenceChanged"/> event when its handle is created. RichTextBoxPlus class can be used instead
	/// of <see cref="System.Windows.Forms.RichTextBox"/> so as to unsubscribe from that event through <see cref="OnHandleCreated"/>.
	/// </summary>
    [ToolboxItemName("RichTextBoxPlus"), 
#if NET8
	ToolboxBitmap(typeof(RichTextBox)),
#else
    ToolboxBitmapAttribute(typeof(RichTextBox)),
#endif
    Description("Provides the same features as System.Windows.Forms.RichTextBox but does not handle UserPreferenceChanged events.")]
    public class RichTextBoxPlus : RichTextBox
    {
		#region Data Members
        /// <summary>
        /// Components
        /// </summary>
        private System.ComponentModel.IContainer components;
		#endregion
		#region Constructors

		#endregion
		#region ISupportsDragDrop Members

		#endregion
		#region Events

		#endregion
		#region Event Handler
        /// <summary>
        /// This event handler invokes <see cref="UnsubscribeUserPreferenceChanged"/> method.
        /// </summary>
        /// <param name="e"><see cref="System.EventArgs"/></param>
        protected override void OnHandleCreated ( EventArgs e )
        {
            //call the base
            base.OnHandleCreated ( e );
            //unsubscribe from UserPreferenceChanged
            UnsubscribeUserPreferenceChanged ();
        }//OnHandleCreated -

        /// <summary>
        /// Unsubscribes from <see cref="SystemEvents.UserPreferenceChanged"/> event.
        /// </summary>
        private void UnsubscribeUserPreferenceChanged ( )
        {
            //a local variable of type UserPreferenceChangedEventHandler
            UserPreferenceChangedEventHandler userPreferenceChangedEvent;
            try
            {
                //the __hidden__ (protected) delegate UserPreferenceChangedHandler of Control class
                userPreferenceChangedEvent = ( UserPreferenceChangedEventHandler ) Delegate.CreateDelegate ( typeof ( UserPreferenceChangedEventHandler ),
                    this ,
                    "UserPreferenceChangedHandler" );
                //trace
				Diagnostic.TraceInfo(string.Format("RichTextBoxPlus: Got handler - {0}", userPreferenceChangedEvent));
            }
            catch
                ( Exception ex )
            {
                //trace
                Diagnostic.TraceError ( string.Format ( "RichTextBoxPlus: Failed to unsubscribe UserPreferenceChangedHandler. {0}" , 
                    ex ) );
                //return ...
                return;
            }//try-catch-{}
            //remove the UserPreferenceChanged delegate from the UserPreferenceChanged event of the SystemEvents class.
            SystemEvents.UserPreferenceChanged -= userPreferenceChangedEvent;
            //trace
            Diagnostic.TraceInfo ( "RichTextBoxPlus: Successfully unsubscribed from UserPreferenceChanged" );
        }//UnsubscribeUserPreferenceChanged -
		#endregion
		#region Methods
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose ( bool disposing )
        {
            if ( disposing && ( components != null ) )
                components.Dispose ();
            base.Dispose ( disposing );
        }

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent ( )
        {
            this.components = new System.ComponentModel.Container ();
        }
	    #endregion
	}
}
