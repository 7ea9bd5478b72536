/*
 * Holds the per-run state that the serializer shares across a read pass or a write pass.
 * SerializerData keeps a two-way map between objects and integer instance-descriptor ids, along
 * with a set of objects already consumed. It also holds the type descriptor context that each
 * subclass creates in its constructor. SerializerReadData adds a wrapping service container,
 * cached type resolution, lazily built lists and a tray-component table keyed by name.
 * SerializerWriteData adds the target XML document, the root component and container, and a
 * component-to-name map. Both subclasses send design-time-only data through an
 * ICustomSerializationService registered in their own service container, and Dispose releases
 * subclass state before the shared maps.
 */
using System;
using System.Collections.Generic;

using RaltaRix.Diagnostics;

namespace RaltaRix.Serialization {
    #region SerializerData
	public class SerializerData : IDisposable {
		
		#region Fields

        /// <summary>
        /// Starts at 0 and is incremented before use, so the first id returned by
        /// AddInstanceDescriptor(object) is 1, leaving 0 free as the not-found result of
        /// GetInstanceDescriptorId.
        /// </summary>
        private int mLastInstanceDescriptorId;

        private SerializationFlags mFlags;

		/// <summary>
		/// Each subclass constructor sets this to a context in Read or Write state; the base class
		/// never assigns it, so TypeDescriptorContext is null on a bare SerializerData.
		/// </summary>
		protected SerializationTypeDescriptorContext mTypeDescriptorContext;

        /// <summary>
        /// These are only initial capacities; the collections grow past them as needed.
        /// </summary>
        protected const int LARGE_DICTIONARY_SIZE = 50;
        protected const int REGULAR_DICTIONARY_SIZE = 20;
        protected const int SMALL_DICTIONARY_SIZE = 10;

        #endregion

        #region IDisposable implementation

        private bool mDisposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// On an explicit call this clears and drops the three descriptor collections. mDisposed is
        /// set on every path, so a second call skips the clearing. Subclasses release their own
        /// fields first and then call this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.mDisposed)
            {
                if (disposing) // called explicitly, so dispose of managed & unmanaged resources
                {
                    if (this.mIdFromInstanceDescriptor != null)
                    {
                        this.mIdFromInstanceDescriptor.Clear();
                        this.mIdFromInstanceDescriptor = null;
                    }
                    if (this.mInstanceDescriptorFromId != null)
                    {
                        this.mInstanceDescriptorFromId.Clear();
                        this.mInstanceDescriptorFromId = null;
                    }
                    if (this.mUsedInstanceDescriptors != null)
                    {
                        this.mUsedInstanceDescriptors.Clear();
                        this.mUsedInstanceDescriptors = null;
                    }
                }
            }
            this.mDisposed = true;
        }

        #endregion

        #region Properties

        public ISerializationTypeDescriptorContext TypeDescriptorContext {
			get { return this.mTypeDescriptorContext; }
		}

        public SerializationFlags Flags {
            get { return this.mFlags; }
            set { this.mFlags = value; }
        }

        /// <summary>
        /// Returned directly, so callers fill and read the same list; it starts empty and is never
        /// replaced.
        /// </summary>
        public List<string> SpecifiedProperties {
            get { return mSpecifiedProperties; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The lookup goes through the reference-equality comparer, so an object that is equal to a
        /// registered one but is a different instance reports false.
        /// </summary>
        public bool ContainsInstanceDescriptor(object obj) {
            if(this.mIdFromInstanceDescriptor.ContainsKey(obj)) {
                return true;
            }
            return false;
        }

        public bool ContainsInstanceDescriptorId(int id) {
            if(this.mInstanceDescriptorFromId.ContainsKey(id)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Assigns the next sequential id and records it in both directions; three calls on a fresh
        /// instance return 1, 2 and 3. Dictionary.Add throws ArgumentException if the same object
        /// is registered twice.
        /// </summary>
        public int AddInstanceDescriptor(object obj) {
            this.mLastInstanceDescriptorId++;
            this.mIdFromInstanceDescriptor.Add(obj, this.mLastInstanceDescriptorId);
            this.mInstanceDescriptorFromId.Add(this.mLastInstanceDescriptorId, obj);
            return this.mLastInstanceDescriptorId;
        }

        /// <summary>
        /// Registers a caller-chosen id without advancing mLastInstanceDescriptorId, so a later
        /// auto-assigned id equal to this one makes Dictionary.Add throw; the same happens for a
        /// repeated object or id here.
        /// </summary>
        public void AddInstanceDescriptor(object obj, int id) {
            this.mIdFromInstanceDescriptor.Add(obj, id);
            this.mInstanceDescriptorFromId.Add(id, obj);
        }

        /// <summary>
        /// Returns 0 for an unregistered object; ids from the auto-assigning overload start at 1.
        /// </summary>
        public int GetInstanceDescriptorId(object obj) {
            if(this.mIdFromInstanceDescriptor.ContainsKey(obj)) {
                return this.mIdFromInstanceDescriptor[obj];
            }
            return 0;
        }

        /// <summary>
        /// Yields a registered object only until RemoveInstanceDescriptor marks it used. After
        /// that, and for unknown ids, the result is null, and callers cannot tell the two cases
        /// apart.
        /// </summary>
        public object GetInstanceDescriptor(int id) {
            if(this.mInstanceDescriptorFromId.ContainsKey(id)) {
                object obj = this.mInstanceDescriptorFromId[id];
                if(!this.mUsedInstanceDescriptors.Contains(obj)) {
                    return obj;
                }
                else {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The object stays in both maps, so ContainsInstanceDescriptorId and
        /// GetInstanceDescriptorId keep reporting it; only GetInstanceDescriptor starts returning
        /// null. Marking the same object twice has no further effect.
        /// </summary>
        public void RemoveInstanceDescriptor(object obj) {
            if(!this.mUsedInstanceDescriptors.Contains(obj)) {
                this.mUsedInstanceDescriptors.Add(obj);
            }
        }

        #endregion

        #region Data members

        /// <summary>
        /// Keyed through ReferenceEqualityComparer, so an overridden Equals or GetHashCode on
        /// stored objects cannot merge distinct instances into one id.
        /// </summary>
        private Dictionary<object, int> mIdFromInstanceDescriptor = new Dictionary<object, int>(REGULAR_DICTIONARY_SIZE, ReferenceEqualityComparer.Instance);

        private Dictionary<int, object> mInstanceDescriptorFromId = new Dictionary<int, object>(REGULAR_DICTIONARY_SIZE);

        /// <summary>
        /// Holds the objects consumed through RemoveInstanceDescriptor, also compared by reference.
        /// </summary>
        private HashSet<object> mUsedInstanceDescriptors = new HashSet<object>(REGULAR_DICTIONARY_SIZE, ReferenceEqualityComparer.Instance);

        private List<string> mSpecifiedProperties = new List<string>();

        #endregion
    }

    /// <summary>
    /// A serializer failure that carries either a severity or a list of error strings. Severity
    /// keeps the enum's default value unless the severity constructor is used.
    /// </summary>
    [Serializable]
    public class SerializerException : Torrovio.Exceptions.BaseApplicationException
    {
        public SerializerException() 
        {
        }

        public SerializerException(string message)
            : base(message)
        {
        }

        public SerializerException(string message, SerializerExceptionSeverity severity)
            : base(message)
        {
            this.mSeverity = severity;
        }

        /// <summary>
        /// The foreach casts each element of errors to string, so a non-string entry throws
        /// InvalidCastException; a null list adds nothing.
        /// </summary>
        public SerializerException(string message, System.Collections.ArrayList errors)
            : base(message)
        {
            if (errors != null)
            {
               foreach(string errorString in errors)
               {
                  this.AdditionalInformation.Add(string.Empty, errorString);
               }
            }
        }

        private SerializerExceptionSeverity mSeverity;
        public SerializerExceptionSeverity Severity
        {
            get { return this.mSeverity; }
        }
    }
    #endregion

    #region SerializerReadData

    /// <summary>
    /// Read-side state: it wraps the caller's service provider, keeps the root creator, and tracks
    /// tray components, references and errors while a document is loaded.
    /// </summary>
    public class SerializerReadData : SerializerData {
		
		#region Constructor

        /// <summary>
        /// serviceProvider and componentCreator must be non-null. designDocument is not checked
        /// here and is only passed on when an IDesignerShell service exists.
        /// </summary>
        public SerializerReadData(System.IServiceProvider serviceProvider, System.Xml.XPath.XPathDocument designDocument, IComponentCreator componentCreator) {
            if(serviceProvider == null) {
                throw new System.ArgumentNullException("serviceProvider");
            }

            if(componentCreator == null) {
                throw new System.ArgumentNullException("componentCreator");
            }

            // ServiceContainer answers from the services added to it and otherwise falls back to
            // serviceProvider, so services registered here stay local to this read.
            this.mServiceContainer = new System.ComponentModel.Design.ServiceContainer(serviceProvider);

            this.mRootComponentCreator = componentCreator;

            // native load
            RaltaRix.Design.IDesignerShell designShellService = serviceProvider.GetService(typeof(RaltaRix.Design.IDesignerShell)) as RaltaRix.Design.IDesignerShell;
            // Without a designer shell, no custom serialization service is created or registered,
            // and GetDesignTimeOnlyNavigator returns null for every id.
            if (designShellService != null)
            {
               this.mCustomSerializationService = new CustomSerializationService(designDocument);
               this.mServiceContainer.AddService(typeof(ICustomSerializationService), this.mCustomSerializationService);
            }

            this.mTypeDescriptorContext = new SerializationTypeDescriptorContext(SerializationState.Read);
        }
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// Drops the read-side fields before base.Dispose clears the shared descriptor maps.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) // called explicitly, so dispose of managed & unmanaged resources
            {
                this.mServiceContainer = null;
                this.mCustomSerializationService = null;
                if (this.mReferences != null)
                {
                    this.mReferences.Clear();
                    this.mReferences = null;
                }
                if (this.mExtendedMetadataTypes != null)
                {
                    this.mExtendedMetadataTypes.Clear();
                    this.mExtendedMetadataTypes = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the wrapping container, so consumers see ICustomSerializationService alongside
        /// the caller's own services.
        /// </summary>
        public System.IServiceProvider ServiceProvider {
            get { return this.mServiceContainer; }
        }

        public bool DesignTimeOnlyMode {
            get { return this.mDesignTimeOnlyMode; }
            set { this.mDesignTimeOnlyMode = value; }
        }

        /// <summary>
        /// The list is created on first access, so even a caller that only reads through this
        /// property allocates it.
        /// </summary>
        public List<ComponentReference> References {
            get { 
                if(this.mReferences == null) {
                    this.mReferences = new List<ComponentReference>(SMALL_DICTIONARY_SIZE);
                }
                return this.mReferences; 
            }
        }

        /// <summary>
        /// Created when the instance is constructed, so it is not null before Dispose; callers
        /// append entries to it directly.
        /// </summary>
        public System.Collections.ArrayList Errors {
            get { return this.mErrors; }
        }

        /// <summary>
        /// Null until ClearTrayComponents runs; after that it lists tray names in the order
        /// AddTrayComponent received them.
        /// </summary>
        public List<string> ComponentNames {
            get { return this.mComponentNames; }
        }

        public IComponentCreator RootComponentCreator {
            get { return this.mRootComponentCreator; }
        }

        /// <summary>
        /// Built on first access from the wrapping service container and reused afterwards.
        /// </summary>
        public IComponentCreator ExtendedMetadataComponentCreator {
            get { 
                if(this.mExtendedMetadataComponentCreator == null) {
                    this.mExtendedMetadataComponentCreator = new RaltaRix.Design.ComponentCreator(this.mServiceContainer);
                }
                return this.mExtendedMetadataComponentCreator; 
            }
        }

        public List<System.Type> ExtendedMetadataTypes {
            get { 
                if(this.mExtendedMetadataTypes == null) {
                    this.mExtendedMetadataTypes = new List<System.Type>(SMALL_DICTIONARY_SIZE);
                }
                return this.mExtendedMetadataTypes; 
            }
        }

        public System.ComponentModel.PropertyDescriptorCollection ComponentTypeInfoProps {
            get { return this.mComponentTypeInfoProps; }
            set { this.mComponentTypeInfoProps = value; }
        }

        #endregion

        #region Tray Components methods

        /// <summary>
        /// Starts a fresh tray set with a new name table and name list, and forgets any fixups.
        /// AddTrayComponent depends on this having run, because both collections start null.
        /// </summary>
        public void ClearTrayComponents() {
            this.mNavigatorFromTrayCompName = new System.Collections.Hashtable(SMALL_DICTIONARY_SIZE);
            this.mComponentNames = new List<string>(SMALL_DICTIONARY_SIZE);
            this.mFixupTrayCompNames = null;
        }

        /// <summary>
        /// True once ClearTrayComponents has created the table, even if no component has been added
        /// yet.
        /// </summary>
        public bool TrayComponentsPresent() {
            if(this.mNavigatorFromTrayCompName != null) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Hashtable.Add throws on a duplicate name, so each tray name can be added only once per
        /// ClearTrayComponents cycle.
        /// </summary>
        public void AddTrayComponent(string name, System.Xml.XPath.XPathNavigator navigator) {
            this.mNavigatorFromTrayCompName.Add(name, navigator);
            this.mComponentNames.Add(name);
        }

        public System.Xml.XPath.XPathNavigator GetTrayComponentNavigator(string name) {
            if(this.mNavigatorFromTrayCompName != null) {
                // The Hashtable indexer yields null for a missing key, so an unknown name returns
                // null instead of throwing.
                return this.mNavigatorFromTrayCompName[name] as System.Xml.XPath.XPathNavigator;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// The array is built from mComponentNames rather than from the table, so it follows the
        /// order of AddTrayComponent calls; adding B and then A returns B's navigator first.
        /// </summary>
        public System.Xml.XPath.XPathNavigator[] GetTrayComponentNavigators() {
            if(this.mNavigatorFromTrayCompName == null) {
                return new System.Xml.XPath.XPathNavigator[0];
            }

            System.Xml.XPath.XPathNavigator[] result = new System.Xml.XPath.XPathNavigator[this.mComponentNames.Count];
            for(int i = 0; i < this.mComponentNames.Count; i++) {
                result[i] = this.mNavigatorFromTrayCompName[this.mComponentNames[i]] as System.Xml.XPath.XPathNavigator;
            }
            return result;
        }

        /// <summary>
        /// Records each name at most once. The list is created on first use and reset to null by
        /// ClearTrayComponents.
        /// </summary>
        public void FixupTrayComponent(string name) {
            if(this.mFixupTrayCompNames == null) {
                this.mFixupTrayCompNames = new List<string>(SMALL_DICTIONARY_SIZE);
            }
            if(!this.mFixupTrayCompNames.Contains(name)) {
                this.mFixupTrayCompNames.Add(name);
            }
        }

        public bool TrayComponentFixedup(string name) {
            if(this.mFixupTrayCompNames != null && this.mFixupTrayCompNames.Contains(name)) {
                return true;
            }
            return false;
        }

        #endregion

        #region CustomSerializationService

        public System.Xml.XPath.XPathNavigator GetDesignTimeOnlyNavigator(int designId) {
            // get type navigator from CustomSerializationService for design time only properties - if null then there are no design time only properties
            if(this.mCustomSerializationService != null) {
                return this.mCustomSerializationService.GetReadableNavigator(designId);
            }
            else {
                return null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Null or empty names return null without any service lookup. The resolution service is
        /// fetched once through the wrapping container and cached; if none is registered anywhere
        /// in the chain, that first lookup throws ServiceNotAvailableException.
        /// </summary>
        public System.Type GetType(string typeName) 
        {
            if(string.IsNullOrEmpty(typeName))
                return null;

            if(this.mTypeResolutionService == null) 
            {
                this.mTypeResolutionService = this.mServiceContainer.GetService(typeof(System.ComponentModel.Design.ITypeResolutionService)) as System.ComponentModel.Design.ITypeResolutionService;
                if(this.mTypeResolutionService == null) 
                {
                    throw new ServiceNotAvailableException(typeof(System.ComponentModel.Design.ITypeResolutionService));
                }
            }
            // Specifies whether an exception is raised in the case that the type is not found.
            //Note: If false is passed for the throwOnError parameter, a failed type resolution attempt returns null. Failed type resolution attempts may still throw exceptions regardless of the value of throwOnError.
            return this.mTypeResolutionService.GetType(typeName, throwOnError: false);
        }

        #endregion

        #region Data members

        private System.ComponentModel.Design.ServiceContainer mServiceContainer;

        private ICustomSerializationService mCustomSerializationService;

        private System.ComponentModel.Design.ITypeResolutionService mTypeResolutionService;

        private System.Collections.ArrayList mErrors = new System.Collections.ArrayList(10);

        private bool mDesignTimeOnlyMode;

        private List<ComponentReference> mReferences;

        private System.Collections.Hashtable mNavigatorFromTrayCompName;
        private List<string> mComponentNames;
        private List<string> mFixupTrayCompNames;

        private IComponentCreator mRootComponentCreator;
        private IComponentCreator mExtendedMetadataComponentCreator;
        private List<System.Type> mExtendedMetadataTypes;
        private System.ComponentModel.PropertyDescriptorCollection mComponentTypeInfoProps;

        #endregion
    }

    #endregion

    #region SerializerWriteData

    /// <summary>
    /// Write-side state: the output XmlDocument, the root component and its container, a
    /// component-to-name map, and a custom serialization service that collects design-time-only
    /// XML.
    /// </summary>
    public class SerializerWriteData : SerializerData {
		
		#region Constructor

        /// <summary>
        /// All four reference arguments must be non-null. Unlike the read side, this constructor
        /// always creates and registers the custom serialization service.
        /// </summary>
        public SerializerWriteData(System.IServiceProvider serviceProvider, System.Xml.XmlDocument document, 
                bool singleDocument, System.ComponentModel.IComponent rootComponent, System.ComponentModel.IContainer container) {

            if(serviceProvider == null) {
                throw new System.ArgumentNullException("serviceProvider");
            }

            if(document == null) {
                throw new System.ArgumentNullException("document");
            }

            if(rootComponent == null) {
                throw new System.ArgumentNullException("rootComponent");
            }

            if(container == null) {
                throw new System.ArgumentNullException("container");
            }

            this.mDocument = document;
            this.mSingleDocument = singleDocument;

            this.mCustomSerializationService = new CustomSerializationService();

            //3.2.2 - some rogue components seem to be adding the service provider of this serializer component 
            //(being passed) as a usable service - will change to a service container as this will then get the 
            //user added services and also the services passed into it as its parent from service provider
            this.mServiceContainer = new System.ComponentModel.Design.ServiceContainer(serviceProvider);
            this.mServiceContainer.AddService(typeof(ICustomSerializationService), this.mCustomSerializationService);

            this.mTypeDescriptorContext = new SerializationTypeDescriptorContext(SerializationState.Write);

            this.RootComponent = rootComponent;
            this.Container = container;
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Disposes the service container, then drops the document, the component map and the root
        /// references, before the base clears the descriptor maps.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) // called explicitly, so dispose of managed & unmanaged resources
            {
                this.mDocument = null;
                if (this.mServiceContainer != null) { this.mServiceContainer.Dispose(); this.mServiceContainer = null; }
                this.mCustomSerializationService = null;
                if (this.mComponents != null) { this.mComponents.Clear(); this.mComponents = null; }
                this.RootComponent = null;
                this.Container = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        public System.IServiceProvider ServiceProvider {
            get { return this.mServiceContainer; }
        }

        public System.ComponentModel.IComponent RootComponent { get; private set; }
        public System.ComponentModel.IContainer Container { get; private set; }

        public System.Xml.XmlDocument Document {
            get { return this.mDocument; }
        }

        public bool SingleDocument {
            get { return this.mSingleDocument; }
        }

        /// <summary>
        /// This member and the two that follow forward to the custom serialization service, whose
        /// writable design document is separate from Document.
        /// </summary>
        public System.Xml.XmlDocument DesignTimeOnlyDocument {
            get { return this.mCustomSerializationService.WritableDesignDocument; }
        }

        public bool DesignTimeOnlyMode {
            get { return this.mDesignTimeOnlyMode; }
            set { this.mDesignTimeOnlyMode = value; }
        }

        public bool IsDesignTimeOnlyDataPresent {
            get { return this.mCustomSerializationService.WritableDataPresent; }
        }

        public System.Xml.XmlNode LastNode {
            get { return this.mCustomSerializationService.LastWritableNode; }
        }

        /// <summary>
        /// Returned directly for callers to fill; it starts empty with the large initial capacity.
        /// </summary>
        public Dictionary<System.ComponentModel.IComponent, string> Components {
            get { return this.mComponents; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// GetNewNode and GetNodeId both forward to the custom service that owns the
        /// design-time-only document.
        /// </summary>
        public System.Xml.XmlNode GetNewNode() {
            return this.mCustomSerializationService.AddWritableNode();
        }

        public int GetNodeId(System.Xml.XmlNode node) {
            return this.mCustomSerializationService.GetWritableNodeId(node);
        }

        #endregion

        #region Data members

        private System.Xml.XmlDocument mDocument;

        private System.ComponentModel.Design.ServiceContainer mServiceContainer;

        private ICustomSerializationService mCustomSerializationService;

        private bool mSingleDocument;

        private bool mDesignTimeOnlyMode;
        private Dictionary<System.ComponentModel.IComponent, string> mComponents = new Dictionary<System.ComponentModel.IComponent, string>(LARGE_DICTIONARY_SIZE);

        #endregion
    }

    #endregion

    /// <summary>
    /// A Component whose only added state is the ComponentXml string; Browsable(false) hides that
    /// string from property grids.
    /// </summary>
    public class UnresolvedComponent : System.ComponentModel.Component
    {
        [System.ComponentModel.Browsable(false)]
        public string ComponentXml { get; set; }
    }
}
