#region Directives

using System;
using System.Windows.Forms;

using RaltaRix.Services;
using RaltaRix.Configuration;
using RaltaRix.Diagnostics;

#endregion

namespace RaltaRix.Dialogs
{
	/// <summary>
	/// A configuration control for the event log settings.
	/// </summary>
	public class EventLogConfigurationControl : System.Windows.Forms.UserControl, IConfigurationControl
    {
        #region Constants

        private const string EVENT_PROPERTY_EXCEPTION_CAPTION = "Event Log Configuration Error";

        #endregion

        #region Members

        private System.ComponentModel.Container components = null;
        private RaltaRix.EventLogProperties propsEventLog;

        private IServiceProvider mServiceProvider;
        private IEventLoggingService mEventLoggingService;
        private INotificationService mNotificationService;
        
        private EventLogInstance mInstance;
        /// <summary>
        /// Only the overload constructor sets this. The parameterless constructor leaves it null.
        /// </summary>
        private readonly ConfigurationSettingsSource mConfigurationSettingsSource;
        #endregion

        #region Construction

        /// <summary>
        /// This is the parameterless form used by the Windows Forms designer.
        /// </summary>
        public EventLogConfigurationControl() 
        {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() builds the child controls before the source is stored.
        /// </summary>
        public EventLogConfigurationControl(ConfigurationSettingsSource configurationSettingsSource) : this()
        {
            mConfigurationSettingsSource = configurationSettingsSource;
        }

        #endregion

        #region Events

        /// <summary>
        /// Property errors are shown only after Initialize has resolved the notification service.
        /// Until then they are dropped.
        /// </summary>
        private void OnPropertyException(object sender, System.Exception ex)
        {
            //If we have the notification service...show the exception.
            if (mNotificationService != null)
                mNotificationService.ShowException(ex, EVENT_PROPERTY_EXCEPTION_CAPTION);
        }

        /// <summary>
        /// Initialize assigns mInstance before hooking this handler. If RegisterLogInstance throws,
        /// the handler is never hooked.
        /// </summary>
        private void OnEventLogDeleted(object sender)
        {
            //Delete the log...
            mInstance.DeleteLog();
        }

        #endregion

        #region Settings

        /// <summary>
        /// Nothing is written here. Fetching the instance from the properties control is the check,
        /// and only an exception counts as failure; the returned value is discarded.
        /// </summary>
        private bool SaveSettings()
        {
            bool bSucceeded = true;

            try
            {
                //Force a get of the current event log instance.
                propsEventLog.GetEventLogInstance();
            }
            catch (System.Exception ex)
            {
                //Fail.
                bSucceeded = false;

                //If we have the notification service, display the error.
                if (mNotificationService != null)
                    mNotificationService.ShowException(ex, EVENT_PROPERTY_EXCEPTION_CAPTION);
            }
            
            //Return the results.
            return bSucceeded;
        }

        /// <summary>
        /// A throwing validation yields false. Only the message text is shown, unlike Save, which
        /// passes the whole exception.
        /// </summary>
        private bool ValidateSettings()
        {
            //Default.
            bool bIsValid = false;

            //Correct.
            try
            {
                //Validate the event log properties and its child controls.
                bIsValid = this.propsEventLog.ValidateChildren();
            }
            catch (System.Exception ex)
            {
                if (mNotificationService != null)
                    mNotificationService.ShowMessage( ex.Message, EVENT_PROPERTY_EXCEPTION_CAPTION );
            }

            //Return the results.
            return bIsValid;
        }

        #endregion
        
        #region IConfigurationControl Interface

		/// <summary>
		/// <see cref="IConfigurationControl.Initialize"/>
		/// </summary>
        public void Initialize(System.IServiceProvider serviceProvider)
        {
            //We have to have a service provider.
            if (serviceProvider == null)
                throw new System.ArgumentNullException("serviceProvider");

            //Store the service provider.
            mServiceProvider = serviceProvider;

            //Cast.
            mEventLoggingService = mServiceProvider.GetService(typeof(IEventLoggingService)) as IEventLoggingService;
            // Both services are required. A missing one throws before the properties control is
            // touched, though mServiceProvider is already stored.
            if (mEventLoggingService == null)
                throw new ServiceNotAvailableException(typeof(IEventLoggingService));

            //Notification service..
            mNotificationService = mServiceProvider.GetService(typeof(INotificationService)) as INotificationService;
            if (mNotificationService == null)
                throw new ServiceNotAvailableException(typeof(INotificationService));

            //Correct - now we just have to create an instance of an event log.
            try
            {
                //Set the event log service.
                this.propsEventLog.Service = mEventLoggingService;

                //Create the new log instance.
                mInstance = mEventLoggingService.RegisterLogInstance(mEventLoggingService.Descriptor, true, false);

                //Hook into the events.
                this.propsEventLog.EventLogPropertyException += new EventLogProperties.EventLogPropertyExceptionHandler(this.OnPropertyException);
                // The handlers are hooked before SetEventLogInstance, so events raised while the
                // instance is being selected reach them.
                this.propsEventLog.EventLogDeleted += new EventLogProperties.EventLogDeletedHandler(this.OnEventLogDeleted);

                //Set this as the selected one.
                this.propsEventLog.SetEventLogInstance(mInstance, true);
            }
            catch (System.Exception ex)
            {
                // Failures here are published, not rethrown. Initialize then returns normally, and
                // mInstance stays unset if registration failed.
                Diagnostic.PublishException(ex);
            }
        }

		/// <summary>
		/// <see cref="IConfigurationControl.ValidateControl"/>
		/// </summary>
        public bool ValidateControl()
        {
            return this.ValidateSettings();
        }

		/// <summary>
		/// <see cref="IConfigurationControl.Save"/>
		/// </summary>
        public bool Save()
        {
            return SaveSettings();
        }

		/// <summary>
		/// <see cref="IConfigurationControl.OnActivate"/>
		/// </summary>
        public void OnActivate()
        {
        }

		/// <summary>
		/// <see cref="IConfigurationControl.OnDeactivate"/>
		/// </summary>
        public void OnDeactivate()
        {
        }

		/// <summary>
		/// <see cref="IConfigurationControl.OnClosed"/>
		/// </summary>
        public void OnClosed()
        {
        }

		/// <summary>
		/// <see cref="IConfigurationControl.Control"/>
		/// </summary>
		public System.Windows.Forms.Control Control
        {
            get { return this; }
        }

		#endregion

		#region Component Designer generated code
            
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Window Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.propsEventLog = new RaltaRix.EventLogProperties();
            this.SuspendLayout();
            // 
            // propsEventLog
            // 
            this.propsEventLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propsEventLog.Location = new System.Drawing.Point( 0, 0 );
            this.propsEventLog.Name = "propsEventLog";
            this.propsEventLog.Service = null;
            this.propsEventLog.Size = new System.Drawing.Size( 485, 310 );
            this.propsEventLog.TabIndex = 1;
            // 
            // EventLogConfigurationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.propsEventLog );
            this.Name = "EventLogConfigurationControl";
            this.Size = new System.Drawing.Size( 485, 310 );
            this.ResumeLayout( false );

        }
		#endregion
        #endregion
    }
}
