/*
 * CitrixContext is a design-surface component that stores the settings for opening a remote
 * published application session and for dismissing dialogs during login. When it is sited outside
 * design mode, Initialize fetches an ICitrixController from the site and hands it this component,
 * and Start and Stop forward to that controller. So Initialize must run before Start, or the
 * controller stays null and Start and Stop only reach the base. IcaAdapterInfo wraps the identity
 * of the component that downloads the ICA file. IcaAdapterInfoTypeConvertor writes that identity
 * as a string when serializing, shows the component's name otherwise, and offers the eligible
 * choices from IEligibleIcaAdapterService as a drop-down list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Globalization;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;
using Torrovio.Citrix.Services;
using Torrovio.Core.ComponentServices;
using RaltaRix;
using RaltaRix.Security;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Citrix
{
    /// <summary>
    /// The root designer is named by string, so it loads only when the design assembly is present.
    /// The other attributes keep the component out of the toolbox and out of import.
    /// </summary>
    [Designer("Torrovio.Citrix.Design.CitrixContextRootDesigner, Torrovio.Citrix.Design", typeof(IRootDesigner))]
    [DesignerCategory("Code")]
    [DesignTimeVisible(false)]
    [ToolboxItem(false)]
    [Importable(false)]
    [DesignComponentInfo(DesignComponentKind.CitrixContext)]
    public class CitrixContext : DesignComponent, ICitrixContext, IExtenderProvider
    {
        public CitrixContext()
        {
            // The override below only adds Browsable(false), so the value set here is stored in
            // the base like any other assignment.
            IsStartStoppable = false;
        }

        /// <summary>
        /// These overrides change no behaviour. They exist to attach Browsable(false), which hides
        /// the inherited members from the property grid while the base keeps the state.
        /// </summary>
        [Browsable(false)]
        public override bool IsStartStoppable
        {
            get { return base.IsStartStoppable; }
            set { base.IsStartStoppable = value; }
        }
        
        [Browsable(false)]
        public override bool IsRunning
        {
            get { return base.IsRunning; }
        }
        
        [Browsable(false)]
        public override bool StartOnProjectStart
        {
            // The getter always reports true, whatever was assigned. The setter still passes the
            // value to the base, which keeps it.
            get { return true; }
            set { base.StartOnProjectStart = value; }
        }

        [ExcludeFromCodeCoverage]
        public override void Initialize()
        {
            base.Initialize();
            // The controller is resolved only for a sited component at run time. In the designer
            // or when unsited, mCitrixController stays null, and the null-conditional calls here
            // and in Start and Stop do nothing.
            if (Site != null && !Site.DesignMode)
            {
                mCitrixController = this.Site.GetService<ICitrixController>(true);
            }
            // base.Initialize runs first, then the controller receives this component so it can
            // read the settings declared below.
            mCitrixController?.Initialize(this);
        }

        [ExcludeFromCodeCoverage]
        public override void Start()
        {
            base.Start();
            // The base starts before the controller. Stop uses the reverse order, so the
            // controller is always started last and stopped first.
            mCitrixController?.Start();
        }

        [ExcludeFromCodeCoverage]
        public override void Stop()
        {
            mCitrixController?.Stop();
            base.Stop();
        }

        /// <summary>
        /// What connectivity strategy to use before trying to connect to the Citrix server
        /// </summary>
        [DisplayName("Connection type")]
        [Description("Specify the connection strategy to use before trying to connect to a Citrix server.")]
        public CitrixConnectionType CitrixConnectionType
        {
            // There is no initializer, so this property holds the enum's default value until it is
            // set or deserialized.
            get;
            set;
        }

        /// <summary>
        /// Specify to use passthrough authentication. That means passing the logged in users Windows identity to the site. Need to assure that the Citrix server allows this type of login
        /// </summary>
        [DisplayName("Enable pass-through authentication")]
        [Category("StoreFront")]
        [Description("Set to True to pass the logged-in user’s Windows identity to the site. The Citrix server must allow this type of login. If set to False, the user provides credentials.")]
        [PropertyViewerFilter("StoreFront", false)]
        public bool UsePassthroughAuthentication
        {
            get;
            set;
        }

        /// <summary>
        /// URL to the Citrix StoreFront website
        /// </summary>
        /// <remarks>
        /// The url is in the form https://storefrontServer/Citrix/StoreWeb
        /// </remarks>
        [DisplayName("StoreFront URL")]
        [Category("StoreFront")]
        [Description("Enter the URL of the Citrix StoreFront website. Here is an example of the URL format:  https://storefrontServer/Citrix/StoreWeb")]
        [PropertyViewerFilter("StoreFront", false)]
        public string StorefrontUrl
        {
            // This is stored exactly as entered, with no format check in this class.
            get;
            set;
        }

        /// <summary>
        /// The name of the Citrix published application
        /// </summary>
        [DisplayName("Published application")]
        [Category("StoreFront")]
        [Description("Specify the name of the Citrix published application. The Citrix server expects to have a published application that starts the Torrovio Loader. The name is not case sensitive.")]
        [PropertyViewerFilter("StoreFront", false)]
        public string CitrixApplicationName
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies an optional folder where the Citrix client is installed.
        /// </summary>
        [Editor("RaltaRix.Adapters.Design.Editors.DirectoryEditor, RaltaRix.Adapters.Design", typeof(UITypeEditor))]
        [DisplayName("Client location")]
        [Category("Startup")]
        [Description("Optionally specify the folder where the Citrix client is installed on the desktop computers. If left blank, the default location for the ICA Client product, as specified in the Windows registry, is used.")]
        [PropertyViewerFilter("Main", false)]
        public string ClientLocation
        {
            // Null or empty is allowed here; per the description, the client location is then
            // taken from the registry by whatever reads this property.
            get;
            set;
        }


        /// <summary>
        /// Save ICA files to temp folder or another specified location
        /// </summary>
        [Editor("RaltaRix.Adapters.Design.Editors.DirectoryEditor, RaltaRix.Adapters.Design", typeof(UITypeEditor))]
        [DisplayName("ICA temp folder")]
        [Category("Startup")]
        [Description("Write the downloaded ICA file to the folder you specify. Only required if the Robot Runtime user does not have permission to write to the temporary folder, as defined in the TEMP environmental variable.")]
        [PropertyViewerFilter("Main", false)]
        public string IcaTempFolder
        {
            // The value is only stored here. Any fallback to TEMP when it is blank happens in the
            // code that consumes it.
            get;
            set;
        }


        /// <summary>
        /// The location of the ApplicationLoader solution
        /// </summary>
        [DisplayName("Project to load")]
        [Category("Startup")]
        [Description("Specify the absolute path to the solution file as it exists on the server. If left blank, Robot Runtime passes the solution to the Citrix server over its connection.")]
        [PropertyViewerFilter("Main", false)]
        public string ProjectToLoad
        {
            get;
            set;
        }

        
        /// <summary>
        /// A set of dialogs to dismiss in case more than one appear during the login process
        /// </summary>
        /// <remarks>
        /// When the runtime tries to logon to the Citrix server it might encounter multiple dialogs in a sequence. Each one must be successfully dismissed or
        /// our login will stall.  Use this property to specify a list of dialogs and the keys to send to each in the order they appear.
        /// </remarks>
        [TypeConverter(typeof(DismissalSpecificationsTypeConverter))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor("Torrovio.Citrix.Design.DialogDismissalEditor, Torrovio.Citrix.Design", typeof(UITypeEditor))]
        [DisplayName("Dialog dismissal list")]
        [Category("Dialog dismissal")]
        [Description("Enter a list of dialogs to dismiss to complete a login to the Citrix server. Include the dialog title and the keys to send to the specified dialog, in the order the dialogs should be dismissed.")]
        [PropertyViewerFilter("Main", false)]
        public List<DismissalSpecification> DialogDismissals
        {
            // DesignerSerializationVisibility.Content makes the designer serializer write the
            // list's items, not a new list. The list is null until it is assigned or deserialized,
            // so readers must allow for null.
            get;
            set;
        }


        /// <summary>
        /// Should the context handle dismissing dialogs as they appear during login
        /// </summary>
        [DisplayName("Dismiss dialogs")]
        [Category("Dialog dismissal")]
        [Description("If set to True, the Citrix context dismisses dialogs that match the specifications that you defined in the Dialog Dismissal List property. If set to False, dialogs are not dismissed.")]
        [PropertyViewerFilter("Main", false)]
        public bool DialogDismissalEnabled
        {
            get;
            // This flag only records the choice. DialogDismissals is kept and serialized whether
            // the flag is true or false.
            set;
        }


        /// <summary>
        /// Flag to determine whether or not the debug information should be sent to the runtime when it starts
        /// </summary>
        [Category("Debug")]
        [DisplayName("Debug remote runtime")]
        [Description("If set to True, the system displays the command log parameters that were passed in at start up. Use to help resolve initialization process problems.")]
        [ReadOnly(true)]
        [PropertyViewerFilter("Main", false)]
        public bool DebugRemoteRuntime
        {
            // ReadOnly(true) only blocks editing in the property grid; code and deserialization
            // can still assign the value.
            get;
            set;
        }

        /// <summary>
        /// Should the system run locally
        /// </summary>
        [ExtendedMetadata(true)]
        [Category("Debug")]
        [DisplayName("Run local")]
        [Description("If set to True, you can run the solution through Robot Studio on the local machine and test functionality. This property is ignored when the solution is deployed.")]
        [PropertyViewerFilter("Main", false)]
        public bool CitrixRunLocal
        {
            get;
            set;
        }

        /// <summary>
        /// Flag specifying to show a dialog for entering citrix credentials. 
        /// </summary>
        /// <remarks>
        /// If true, a dialog will always appear to prompt the user for Citrix
        /// credentials.  If False, a dialog will appear only if Citrix
        /// credentials are not specified.  By default, the credentials are
        /// stored in AppData.
        /// </remarks>
        [DisplayName("Show credential dialog")]
        [Category("Credentials")]
        [Description("If set to True, a dialog appears for the user to enter Citrix credentials. If set to False, the dialog only appears if Citrix credentials are omitted. By default, the credentials are stored in the AppData.")]
        [PropertyViewerFilter("StoreFront", false)]
        public bool ShowCitrixPasswordDialog
        {
            get;
            set;
        }


        /// <summary>
        /// The converter saves this as an identity string and displays the chosen component's name.
        /// It is null when nothing is selected, including when an empty string is loaded.
        /// </summary>
        [TypeConverter(typeof(IcaAdapterInfoTypeConvertor))]
        [Category("WebInterface")]
        [DisplayName("Application")]
        [Description("Select the application that handles the Citrix ICA file download. Ensure that the application includes a public method named DownloadIca and returns an absolute path to an ICA file.")]
        [PropertyViewerFilter("WebInterface", false)]
        public IcaAdapterInfo IcaAdapter
        {
            get;
            set;
        }

        #region sensitive shadow

        /// <summary>
        /// This is hidden from the property grid for the same reason as the members above; the
        /// value still lives in the base.
        /// </summary>
        [Browsable(false)]
        public override bool Sensitive
        {
            get { return base.Sensitive; }
            set { base.Sensitive = value; }
        }

        #endregion

        #region private data
        
        /// <summary>
        /// The controller is set only by Initialize at run time. It stays null in the designer, so
        /// every use goes through a null-conditional call.
        /// </summary>
        private ICitrixController mCitrixController;
                
        #endregion
    }

    /// <summary>
    /// This holds just one identity, so that the converter and the drop-down list have a dedicated
    /// type to work on.
    /// </summary>
    public class IcaAdapterInfo
    {
        public ComponentIdentity AdapterId { get; set; }
    }
    
    /// <summary>
    /// The converter's behaviour depends on the context. Under an
    /// ISerializationTypeDescriptorContext it round-trips the identity string; elsewhere it
    /// produces a display name and accepts no text.
    /// </summary>
    public class IcaAdapterInfoTypeConvertor : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == null)
            {
                throw new ArgumentNullException("sourceType");
            }

            if (sourceType == typeof (string))
            {
                // In any other context a string cannot be converted, so a property grid offers no
                // free-text editing and the value can only be picked from GetStandardValues.
                return context is ISerializationTypeDescriptorContext;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            // Both targets are reported as supported in every context, although the string result
            // differs by context in ConvertTo.
            if (destinationType == typeof (ComponentIdentity) || destinationType == typeof (string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            IcaAdapterInfo adapterInfo = value as IcaAdapterInfo;
            // A null value, or one of another type, returns null before the target type is
            // examined, so even an unsupported target yields null here.
            if (adapterInfo == null)
            {
                return null;
            }

            if (destinationType == typeof (ComponentIdentity))
            {
                // The stored identity is returned as is, not copied.
                return adapterInfo.AdapterId;
            }

            if (destinationType != typeof (string))
            {
                throw new ArgumentException("Conversion to '" + destinationType.FullName + "' is not supported.", "destinationType");
            }

            if (context is ISerializationTypeDescriptorContext) //during serialization, return the id
            {
                // The saved text is the identity's ToString, which ConvertFrom passes back into
                // the ComponentIdentity constructor. The two must stay paired for a save and load
                // to return the same identity.
                return adapterInfo.AdapterId.ToString();
            }
            else //otherwise, return the name of the adapter
            {
                // For display, the context's Container must act as a service provider, because the
                // component's name is looked up through IComponentInfoService by its identity.
                IServiceProvider provider = context.Container as IServiceProvider;
                if (provider == null)
                {
                    throw new ApplicationException("Context's container is not an IServiceProvider");
                }
                IComponentInfoService componentInfoService = provider.GetService<IComponentInfoService>(true);
                return componentInfoService.GetName(adapterInfo.AdapterId);
            }
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null)
            {
                // Null maps to null before the context check, so this works even outside
                // serialization.
                return null;
            }

            if (!(context is ISerializationTypeDescriptorContext))
            {
                // Text typed outside serialization is refused, which matches CanConvertFrom
                // reporting false in that case.
                throw new ApplicationException("Can only convert from a different type during serialization.");
            }

            string stringValue = value as string;
            if (stringValue == null)
            {
                throw new ApplicationException("Converting from " + value.GetType().FullName + " not supported");
            }

            if (String.IsNullOrEmpty(stringValue))
            {
                // An empty saved string means no adapter was chosen, so IcaAdapter loads as null
                // rather than wrapping an empty identity.
                return null;
            }

            // Every other string becomes a new wrapper. For example, a saved identity string
            // yields an IcaAdapterInfo whose AdapterId is built from that same text.
            IcaAdapterInfo adapterInfo = new IcaAdapterInfo { AdapterId = new ComponentIdentity(stringValue) };
            return adapterInfo;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Returning true makes the property grid show a drop-down list built from
            // GetStandardValues.
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            IServiceProvider provider = context?.Container as IServiceProvider;
            if (provider == null)
            {
                // With no context, or a container that is not a service provider, null is returned
                // and no list is offered.
                return null;
            }

            IEligibleIcaAdapterService eligibleAdapterService = provider.GetService<IEligibleIcaAdapterService>(true);
            List<IcaAdapterInfo> retVal = new List<IcaAdapterInfo>();
            // Each eligible identity is wrapped in a new IcaAdapterInfo, in the order the service
            // returns them. Their display text comes from the name lookup in ConvertTo.
            eligibleAdapterService.GetEligibleAdaptersIds().ForEach(id => retVal.Add(new IcaAdapterInfo() { AdapterId = id }), false);
            return new StandardValuesCollection(retVal);
        }
    }
}
