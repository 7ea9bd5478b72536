/*
 * Keeps a record ("ghost") of one UI control found through a framework plug-in
 * (IFrameworkServices), so the control can be recognized again later by a stable TorrovioId, its
 * type names, a weighted attribute set and position values measured against its parent.
 * CreateGhost first asks GhostList whether the control already has a ghost, and only builds and
 * registers a new one when it has none; CreateTempGhost builds a ghost for matching that is never
 * registered. One ghost can hold several live instances keyed by automation id: the first is the
 * primary, later ones mark the ghost as a clone, and a lock on the instance dictionary guards
 * them. Attributes live in two parallel dictionaries (by name and by type), and names removed from
 * them are tracked in EliminatedAttributes. All ghosts share a static id generator and a root
 * ghost, which also receives every timestamp written on any ghost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Xray.Cryptography;
using Newtonsoft.Json.Converters;
using System.Linq;
using System.Diagnostics;

namespace Torrovio.Xray
{
    /// <summary>
    /// Defines an Xray ghost control
    /// </summary>
    [JsonConverter(typeof(GhostConverter))]
    public class Ghost
    {
        /// <summary>
        /// Class name
        /// </summary>
        public const string ClassName = "Ghost";

        //
        // Default constructor used during serialization/deserialization
        //
        /// <summary>
        /// Default constructor required during serialization/deserialization.
        /// </summary>
        public Ghost()
        {
            // _extraFields is the Newtonsoft JsonExtensionData bag for JSON properties that match
            // no member; allocating it here gives the serializer somewhere to put them when an
            // archive is read through this parameterless constructor.
            _extraFields = new Dictionary<string, JToken>();
        }

        /// <summary>
        /// Create a ghost with a TorrovioId; a new TorrovioId is generated when zero is passed.
        /// </summary>
        /// <param name="torrovioId">TorrovioId</param>
        private Ghost(int torrovioId)
        {
            // Zero means "generate one": the shared static generator hands out the next id. Any
            // other value, such as the root or temporary id passed by the factories, is stored
            // unchanged.
            if (torrovioId == 0)
            {
                // The early return keeps the generated id from being overwritten by the zero
                // argument below.
                TorrovioId = s_TorrovioIdGenerator.NextId;
                return;
            }

            TorrovioId = torrovioId;
        }

        /// <summary>
        /// Create a ghost for a control.
        /// </summary>
        /// <param name="control">Associated control</param>
        /// <param name="frameworkServices">Framework services</param>
        /// <param name="torrovioId">TorrovioId</param>
        private Ghost(object control, IFrameworkServices frameworkServices, int torrovioId)
            : this(torrovioId)
        {
            // Intrinsics have to exist before anything else runs, because the derived constructor
            // writes ContainerControlIdentifier.Value directly; each intrinsic is bound to one of
            // this ghost's getter methods.
            SetupIntrinsics();
            FrameworkServices = frameworkServices;

            if (FrameworkServices != null)
            {
                // A null framework name is stored as an empty string, so ToString and
                // serialization always get a string.
                FrameworkName = frameworkServices.FrameworkName ?? "";
            }
            else
            {
                // Without framework services the ghost is labelled as a plain "DotNet" ghost.
                FrameworkName = "DotNet";
            }

            // Temporary ghosts are not assigned an instance
            if (control != null && torrovioId != TorrovioIdGenerator.TempId)
            {
                // AssignInstance calls FrameworkServices, which is why that property is set above.
                // The return skips the blanking below; the derived constructor then fills in the
                // type names itself.
                AssignInstance(control);
                return;
            }

            // With no control, or a temporary id, no instance is attached: the type names are
            // blanked and the automation id is zero, so Id reads 0 and HasInstance is false.
            SupportedTypeName = string.Empty;
            UnderlyingTypeName = string.Empty;
            RealTypeName = string.Empty;
            AssemblyQualifiedTypeName = string.Empty;
            mAutomationId = 0;
        }

        /// <summary>
        /// Create a ghost for a control within a parent ghost.
        /// </summary>
        /// <param name="parent">Parent ghost</param>
        /// <param name="control">Associated control</param>
        /// <param name="frameworkServices">Framework services</param>
        /// <param name="torrovioId">TorrovioId</param>
        private Ghost(Ghost parent, object control, IFrameworkServices frameworkServices, int torrovioId = 0)
            : this(control, frameworkServices, torrovioId)
        {
            // These checks run only after the chained constructors have finished, since C# runs
            // the ": this(...)" chain first; they guard the type and attribute lookups below,
            // which dereference both arguments.
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            if (frameworkServices == null)
            {
                throw new ArgumentNullException(nameof(frameworkServices));
            }

            // Parent is set here, after the chained constructor has already assigned the instance;
            // the intrinsic getters and RemoveInstance both reach the container through it.
            Parent = parent;

            // The runtime type supplies three names: the general type the framework's attribute
            // dictionary supports, the exact full name, and the assembly-qualified name used to
            // pick attributes.
            Type controlType = control.GetType();
            // SupportedTypeName is the most derived type the framework's attribute dictionary
            // supports for this runtime type, so a subclass control is filed under the base type
            // the dictionary knows.
            SupportedTypeName = UnifiedTypeAttributeDictionary.GetTypeAttributeDictionary(frameworkServices).GetSupportedTypeName(controlType);
            RealTypeName = controlType.FullName;

            UnderlyingTypeName = string.Empty;
            string underlyingTypeName = string.Empty;
            // The plug-in may have no underlying type name for this control; when it returns
            // false, UnderlyingTypeName stays empty rather than taking whatever the out parameter
            // holds.
            if (frameworkServices.GetUnderlyingTypeName(control, out underlyingTypeName))
            {
                UnderlyingTypeName = underlyingTypeName;
            }

            AssemblyQualifiedTypeName = controlType.AssemblyQualifiedName;
            DefaultLabel = frameworkServices.GetDefaultLabel(control);
            TargetTypeName = frameworkServices.GetTargetTypeName(control);
            // The container identifier intrinsic is seeded straight from the framework, not
            // through Update, so the first later Update compares against a real value.
            ContainerControlIdentifier.Value = frameworkServices.GetContainerUniqueIdentifier(control);

            ControlRect rect;
            // GetRect reports the bounds through an out parameter; its return value is not
            // checked, so whatever it leaves in rect becomes ControlRect.
            frameworkServices.GetRect(control, out rect);
            ControlRect = rect;

            // Attributes are taken from the framework's shared dictionary, keyed by supported type
            // and assembly-qualified name; AssignAttributes drops the zero-weight ones and clones
            // the rest onto this ghost.
            AttributeCollection attributes = UnifiedTypeAttributeDictionary.GetTypeAttributeDictionary(frameworkServices).GetCurrentAttributes(SupportedTypeName, AssemblyQualifiedTypeName);
            AssignAttributes(attributes);

            // UpdateTorrovioId informs the framework and subscribers of the id, but it acts only
            // when an instance was attached, so a temporary ghost built without one stays silent
            // here.
            if (torrovioId != TorrovioIdGenerator.InvalidId)
            {
                UpdateTorrovioId();
            }
        }

        //
        // Manual instantiation
        //
        private static readonly TorrovioIdGenerator s_TorrovioIdGenerator = new TorrovioIdGenerator();
        /// <summary>
        /// Static field initializers run in textual order, so the id generator above already exists
        /// when the root ghost is built. The root gets only the id constructor: no intrinsics,
        /// services, attributes or instances.
        /// </summary>
        private static readonly Ghost s_RootGhost = new Ghost(TorrovioIdGenerator.RootId);

        /// <summary>
        /// Initialize TorrovioId globally; across ghosts
        /// </summary>
        /// <param name="torrovioId">TorrovioId</param>
        public static void InitializeTorrovioId(int torrovioId)
        {
            // Pass passed TorrovioId and move to next id
            s_TorrovioIdGenerator.Initialize(torrovioId + 1);
        }

        /// <summary>
        /// Assign unique Id to this ghost
        /// </summary>
        public void AssignTorrovioId()
        {
            // Replaces the current id with a fresh one from the shared generator. UpdateTorrovioId
            // is not called, so neither the framework nor TorrovioIdChangedEvent subscribers are
            // told of the change.
            TorrovioId = s_TorrovioIdGenerator.NextId;
        }

        /// <summary>
        /// Xray internal
        /// </summary>
        public static Ghost RootGhost
        {
            get
            {
                // There is one root for the whole process. Both factory methods use it when no
                // parent is given, and the timestamp setters copy every value into it.
                return s_RootGhost;
            }
        }

        /// <summary>
        /// Create a ghost control with an Automation object
        /// </summary>
        /// <param name="parent">Parent ghost</param>
        /// <param name="control">Associated control</param>
        /// <param name="insertMode">True if inserting into dynamic container, false otherwise</param>
        /// <param name="frameworkServices">Framework services</param>
        /// <returns>A populated ghost</returns>
        public static Ghost CreateGhost(Ghost parent, object control, bool insertMode, IFrameworkServices frameworkServices)
        {
            // A null parent means a top-level control, so the new ghost is filed under the shared
            // root and its ParentId reads the root's TorrovioId.
            if (parent == null)
            {
                parent = RootGhost;
            }

            // See if this control is already assigned to a ghost. This can happen on a control that derives from a base class.
            // For example, a SystemTextBox derives from a TextBox. We only want to create a Ghost for the TextBox portion since Xray
            // only cares about Level2 base classes.
            Ghost g = GhostList.GetGhost(control);

            // Only a control GhostList does not know gets a new ghost. An existing ghost is
            // returned as it is, even when insertMode differs from the value it was created with.
            if (g == null)
            {
                // Id argument 0 makes the constructor generate a fresh TorrovioId. The constructor
                // also assigns the instance, which already records it in GhostList's instance map
                // before AddGhost files the ghost under its parent.
                g = new Ghost(parent, control, frameworkServices, 0);
                // The description uses ToString, e.g. framework name "DotNet", automation id 42
                // and TorrovioId 7 give "Control=DotNet.42.TorrovioId:7".
                g.FrameworkServices.NotifyXrayEvent(key: "ControlDiscovered", description: "Control=" + g.ToString(), severity: TraceLevel.Info);
                g.IsInserted = insertMode;
                // Registering under the parent is what makes the ghost show up in parent.Children
                // and in later GhostList lookups.
                GhostList.AddGhost(parent, g);
            }

            return g;
        }

        /// <summary>
        /// Create a temporary ghost control for an Automation object
        /// </summary>
        /// <param name="id">TorrovioId</param>
        /// <returns>A temporary ghost</returns>
        public static Ghost CreateTempGhost(int id)
        {
            // Create "dumb" ghost
            Ghost g = new Ghost(id)
            {
                mInitialized = false
            };

            // Only the id constructor ran, so this ghost has no intrinsics, services, attributes
            // or instance, and mInitialized is false; IsInitialized lets callers tell this id
            // placeholder from a real ghost.
            return g;
        }

        /// <summary>
        /// Create a temporary ghost for the purpose of matching
        /// </summary>
        /// <param name="parent">Parent ghost.</param>
        /// <param name="control">Control</param>
        /// <param name="frameworkServices">Framework services</param>
        /// <returns>The temporary ghost.</returns>
        public static Ghost CreateTempGhost(Ghost parent, object control, IFrameworkServices frameworkServices)
        {
            // As in CreateGhost, a missing parent means the root, so type and attribute lookups
            // and ParentId still have a container.
            if (parent == null)
            {
                parent = RootGhost;
            }

            // See if this control is already assigned to a ghost. This can happen on a control that derives from a base class.
            // For example, a SystemTextBox derives from a TextBox. We only want to create a Ghost for the TextBox portion since Xray
            // only cares about Level2 base classes.
            Ghost g = GhostList.GetGhost(control);

            // If the control has already been assigned to a ghost skip creation of a new ghost
            // If this control is a clone that is already assigned then this is returned.
            if (g == null)
            {
                // Passing TempId stops the chained constructor from calling AssignInstance, so the
                // instance is not attached and GhostList's instance map is not touched, yet
                // attributes and type names are still filled for matching.
                g = new Ghost(parent, control, frameworkServices, TorrovioIdGenerator.TempId);

                // Assume control is inserted
                g.IsInserted = true;

                // Don't add to list as it is temporary
            }

            // The caller gets either an existing registered ghost or an unregistered temporary
            // one; only the second has IsInserted forced to true by this method.
            return g;
        }

        /// <summary>
        /// Assign Id; generate if necessary
        /// </summary>
        [ReadOnly(true)]
        public int TorrovioId { get; set; } = TorrovioIdGenerator.InvalidId;

        /// <summary>
        ///  Assignment phase in which the Id was assigned.
        /// </summary>
        [ReadOnly(true)]
        [DefaultValue("")]
        public string TorrovioIdAssignment { get; set; } = string.Empty;

        /// <summary>
        /// Direction used to calculate relative position. -1 means none, 0 leftrp, 1 rightrp, 2 top rp, 3 bottom rp, 4 unresolved.
        /// </summary>
        [ReadOnly(true)]
        [DefaultValue(-1)]
        public int RelativePositionDirectionUsed { get; set; } = -1;

        /// <summary>
        /// Direction used to calculate relative position. -1 means none, 0 left, 1 right, 2 top, 3 bottom.
        /// </summary>
        [ReadOnly(true)]
        [DefaultValue(-1)]
        public int NeighborDirectionUsed { get; set; } = -1;

        /// <summary>
        /// Rectangle of the control.
        /// </summary>
        [ReadOnly(true)]
        public ControlRect ControlRect { get; set; } = ControlRect.Empty;

        private ContainerChildBehavior mContainerChildBehavior;

        /// <summary>
        /// Automation id of the primary instance. Zero means "no instance": GetInstanceAutomationId
        /// returns 0 for "not found" and RemoveInstance ignores a zero id.
        /// </summary>
        private ulong mAutomationId;
        /// <summary>
        /// The primary instance: the first one assigned, or the replacement chosen in
        /// RemoveInstance. It is read and changed only under the mInstances lock.
        /// </summary>
        private object mInstance;
        /// <summary>
        /// Maps automation id to instance for every live instance, primary included. Its SyncRoot
        /// is the lock for mInstance, mAutomationId and CurrentInstanceUri, and its Add throws if
        /// an automation id is already a key.
        /// </summary>
        private ListDictionary mInstances = new ListDictionary();

        /// <summary>
        /// Backs Suspended; nothing in this class reads it.
        /// </summary>
        private bool mSuspended;

        // For Level 1 (deprecated)
        private int mAssignedByCreate;
        /// <summary>
        /// These counters back the AssignedBy* properties; this class only stores and returns them
        /// through the setters and getters.
        /// </summary>
        private int mAssignedByControlId;
        private int mAssignedByControlIdClone;
        private int mAssignedByRelativePosition;
        private int mAssignedByAttributePathCreate;
        private int mAssignedByAttributePath;
        private int mAssignedByAttributePathClone;
        private int mAssignedByNeighbor;        // By left/right/top/bottom neighbor
        private int mAssignedByNeighborClone;   // By left/right/top/bottom neighbor on clone
        private int mAssignedByUnidentifiedCreate;

        // For internal use only; do not serialize
        private int mParentId;

        /// <summary>
        /// Cache for ContainerControlIdentifierNativePropertyName, filled lazily from the framework
        /// services.
        /// </summary>
        private string mIdentifierPropertyNames = string.Empty;

        /// <summary>
        /// Newtonsoft's JsonExtensionData attribute marks this private dictionary as the place for
        /// JSON properties that match no member of the class.
        /// </summary>
        [JsonExtensionData]
        private IDictionary<string, JToken> _extraFields;

        /// <summary>
        /// XPath to control
        /// </summary>
        [ReadOnly(true)]
        [DefaultValue("")]
        public string AttributePath { get; set; } = string.Empty;

        /// <summary>
        /// Underlying type name as provided by plugin.
        /// </summary>
        [ReadOnly(true), DefaultValue("")]
        public string UnderlyingTypeName { get; set; } = string.Empty;

        /// <summary>
        /// Child IDs rendered invalid after control is finalized
        /// </summary>
        [ReadOnly(true), Browsable(false)]
        public List<string> InvalidChildIds { get; set; } = new List<string>();

        /// <summary>
        /// Attributes of this ghost.
        /// </summary>
        [ReadOnly(true), Browsable(false)]
        public AttributeCollection Attributes { get; set; } = new AttributeCollection(string.Empty);

        /// <summary>
        /// Attributes that were eliminated in the process
        /// </summary>
        [ReadOnly(true), Browsable(true)]
        public List<string> EliminatedAttributes { get; set; } = new List<string>();

        /// <summary>
        /// Default label of the control.
        /// </summary>
        [DefaultValue("")]
        public string DefaultLabel { get; set; } = string.Empty;

        /// <summary>
        /// Target type name as provided by the framework.
        /// </summary>
        [ReadOnly(true), DefaultValue("")]
        public string TargetTypeName { get; set; } = string.Empty;

        //
        // Non-serialized attributes
        //

        /// <summary>
        /// Automation ID.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [ReadOnly(true)]
        public ulong Id
        {
            get
            {
                // Reads the primary automation id without taking the instance lock; it is 0 when
                // no instance is attached.
                return mAutomationId;
            }
        }

        /// <summary>
        /// Underlying control.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [ReadOnly(true)]
        public object Instance
        {
            get
            {
                // The lock keeps a reader from seeing mInstance in the middle of RemoveInstance
                // switching to a replacement.
                lock (mInstances.SyncRoot)
                {
                    return mInstance;
                }
            }
        }

        /// <summary>
        /// True if clone.
        /// </summary>
        [ReadOnly(true), DefaultValue(false)]
        public bool IsClone { get; set; }

        /// <summary>
        /// True if this control is inserted into a dynamic container using the Insert mode.
        /// </summary>
        [ReadOnly(true), DefaultValue(false)]
        public bool IsInserted { get; set; }


        /// <summary>
        /// Created using a specified Create method.
        /// </summary>
        [ReadOnly(true), DefaultValue(0)]
        public int AssignedByCreate
        {
            // Each AssignedBy* property is a plain pass-through to its backing counter; the values
            // are set and read elsewhere, and DefaultValue(0) matches the counter's initial value.
            get
            {
                return mAssignedByCreate;
            }

            set
            {
                mAssignedByCreate = value;
            }
        }

        /// <summary>
        /// Assigned by ControlId, Level1, <see cref="XrayMemberExtensions.ControlId"/>
        /// </summary>
        [ReadOnly(true), DefaultValue(0)]
        public int AssignedByControlId
        {
            get
            {
                return mAssignedByControlId;
            }

            set
            {
                mAssignedByControlId = value;
            }
        }

        /// <summary>
        /// ControlId on a clone, Level1, <see cref="XrayMemberExtensions.ControlId"/>
        /// </summary>
        [ReadOnly(true), DefaultValue(0)]
        public int AssignedByControlIdClone
        {
            get
            {
                return mAssignedByControlIdClone;
            }

            set
            {
                mAssignedByControlIdClone = value;
            }
        }

        /// <summary>
        /// Assigned by relative position, Level1, <see cref="XrayMemberExtensions.RelativePosition"/>
        /// </summary>
        [ReadOnly(true), DefaultValue(0)]
        public int AssignedByRelativePosition
        {
            get
            {
                return mAssignedByRelativePosition;
            }

            set
            {
                mAssignedByRelativePosition = value;
            }
        }

        /// <summary>
        /// Set to AttributePathCreate, a newly supplied AttributePath, Level1, <see cref="XrayMemberExtensions.AttributePath"/>
        /// </summary>
        [ReadOnly(true), DefaultValue(0)]
        public int AssignedByAttributePathCreate
        {
            get
            {
                return mAssignedByAttributePathCreate;
            }

            set
            {
                mAssignedByAttributePathCreate = value;
            }
        }

        /// <summary>
        /// Set to AttributePath, a previously supplied AttributePath, Level1, <see cref="XrayMemberExtensions.AttributePath"/>
        /// </summary>
        [ReadOnly(true), DefaultValue(0)]
        public int AssignedByAttributePath
        {
            get
            {
                return mAssignedByAttributePath;
            }

            set
            {
                mAssignedByAttributePath = value;
            }
        }

        /// <summary>
        /// Set to AttributePath, a previously supplied AttributePathClone, Level1, <see cref="XrayMemberExtensions.AttributePath"/>
        /// </summary>
        [ReadOnly(true), DefaultValue(0)]
        public int AssignedByAttributePathClone
        {
            get
            {
                return mAssignedByAttributePathClone;
            }

            set
            {
                mAssignedByAttributePathClone = value;
            }
        }


        /// <summary>
        /// Assigned by any of the neighbor techniques
        /// </summary>
        [ReadOnly(true), DefaultValue(0)]
        public int AssignedByNeighbor
        {
            get
            {
                return mAssignedByNeighbor;
            }
            set
            {
                mAssignedByNeighbor = value;
            }
        }

        /// <summary>
        /// Assigned by any of the neighbor techniques on a clone
        /// </summary>
        [ReadOnly(true), DefaultValue(0)]
        public int AssignedByNeighborClone
        {
            get
            {
                return mAssignedByNeighborClone;
            }
            set
            {
                mAssignedByNeighborClone = value;
            }
        }

        /// <summary>
        /// Created using an unidentified creation technique.
        /// </summary>
        [ReadOnly(true), DefaultValue(0)]
        public int AssignedByUnidentifiedCreate
        {
            get
            {
                return mAssignedByUnidentifiedCreate;
            }

            set
            {
                mAssignedByUnidentifiedCreate = value;
            }
        }

        /// <summary>
        /// Technique that was used at final disposition of control.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [ReadOnly(true), DefaultValue(XrayTechniqueEnum.None)]
        public XrayTechniqueEnum XrayTechniqueUsed { get; set; }

        /// <summary>
        /// This container's children behavior. Defaults to Static.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [ReadOnly(true), DefaultValue(ContainerChildBehavior.Static)]
        public ContainerChildBehavior ContainerChildBehavior
        {
            get
            {
                // Plain pass-through; the field starts at the enum's default value until it is
                // set.
                return mContainerChildBehavior;
            }

            set
            {
                mContainerChildBehavior = value;
            }
        }

        /// <summary>
        /// Serves as a cache for container
        /// </summary>
        [JsonIgnore]
        public List<RelativePositionIndices> RelativePositionIndices { get; set; } = null;

        /// <summary>
        /// Serves as a cache for container
        /// </summary>
        [JsonIgnore]
        public Neighbors Neighbors { get; set; } = null;

        /// <summary>
        /// Re-assigns TorrovioId for existing ghosts. This is done after resolving matches in an archive
        /// at the time the archive is loaded.
        /// </summary>
        public void UpdateTorrovioId()
        {
            // Only a ghost with a live instance notifies. A ghost loaded from an archive without
            // an instance keeps its new id silently until an instance is attached.
            if (HasInstance)
            {
                // The framework is notified first, then event subscribers, both with the same id.
                FrameworkServices?.NotifyTorrovioIdChanged(this, TorrovioId);

                // Because of circular references, use an event handler and call NotifyTorrovioIdChanged immediately
                OnTorrovioIdChanged(new TorrovioIdEventArgs(TorrovioId));
            }
        }

        /// <summary>
        /// Index
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// TorrovioId of parent
        /// </summary>
        [ReadOnly(true)]
        public int ParentId
        {
            get
            {
                // While a parent is linked, the cached value is refreshed from it on every read;
                // Parent is not serialized, so after loading, the value written through the setter
                // is returned until a parent is assigned.
                if (Parent != null)
                {
                    mParentId = Parent.TorrovioId;
                }

                return mParentId;
            }
            set
            {
                mParentId = value;
            }
        }

        /// <summary>
        /// Type of control. Indicates the most derived general type of this control generically supported by the
        /// framework. It is what was provided by the deployed framework.
        /// </summary>
        [ReadOnly(true), DefaultValue("")]
        public string SupportedTypeName { get; set; }

        /// <summary>
        /// Returns the actual control name as provided by the low-level automation API.
        /// </summary>
        [ReadOnly(true), DefaultValue("")]
        public string RealTypeName { get; set; }

        /// <summary>
        /// Fully qualified assembly name.
        /// </summary>
        [ReadOnly(true), DefaultValue("")]
        public string AssemblyQualifiedTypeName { get; set; }

        /// <summary>
        /// Framework
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [ReadOnly(true)]
        [Browsable(false)]
        public IFrameworkServices FrameworkServices
        {
            get;
            set;
        }

        /// <summary>
        /// Framework name
        /// </summary>
        [JsonProperty("FrameworkName")]
        [DefaultValue("")]
        [ReadOnly(true)]
        public string FrameworkName
        {
            get;
            set;
        }

        /// <summary>
        /// Native property name used to set the container identifier.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [ReadOnly(true)]
        public string ContainerControlIdentifierNativePropertyName
        {
            get
            {
                // The name is fetched lazily, only when services exist and the cache is empty; if
                // the services return null or empty, the fetch repeats on every read.
                if ((FrameworkServices != null) && string.IsNullOrEmpty(mIdentifierPropertyNames))
                {
                    mIdentifierPropertyNames = FrameworkServices.ContainerUniqueIdentifierNativePropertyName;
                    return mIdentifierPropertyNames;
                }

                return mIdentifierPropertyNames;
            }
        }

        /// <summary>
        /// Formula identifier
        /// </summary>
        [ReadOnly(true)]
        public Intrinsic<string> ContainerControlIdentifier { get; set; }

        /// <summary>
        /// Left relative position formula.
        /// </summary>
        [ReadOnly(true)]
        public Intrinsic<int> LeftRelativePosition { get; set; }

        /// <summary>
        /// RightRelativePosition formula.
        /// </summary>
        [ReadOnly(true)]
        public Intrinsic<int> RightRelativePosition { get; set; }

        /// <summary>
        /// TopRelativePosition formula.
        /// </summary>
        [ReadOnly(true)]
        public Intrinsic<int> TopRelativePosition { get; set; }

        /// <summary>
        /// BottomRelativePosition formula.
        /// </summary>
        [ReadOnly(true)]
        public Intrinsic<int> BottomRelativePosition { get; set; }

        /// <summary>
        /// LeftNeighbor formula.
        /// </summary>
        [ReadOnly(true)]
        public Intrinsic<int> LeftNeighbor { get; set; }

        /// <summary>
        /// RightNeighbor formula.
        /// </summary>
        [ReadOnly(true)]
        public Intrinsic<int> RightNeighbor { get; set; }

        /// <summary>
        /// TopNeighbor formula.
        /// </summary>
        [ReadOnly(true)]
        public Intrinsic<int> TopNeighbor { get; set; }

        /// <summary>
        /// BottomNeighbor formula.
        /// </summary>
        [ReadOnly(true)]
        public Intrinsic<int> BottomNeighbor { get; set; }

        /// <summary>
        /// Attributes used for comparisons.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [ReadOnly(true)]
        [DisplayName("Attributes")]
        [Editor("Torrovio.Xray.Design.DisplayAttributeEditor, Torrovio.Xray.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public List<AttributeDisplay> AttributesDisplay
        {
            get
            {
                // A new list is built on every read, so changes to it never reach Attributes.
                List<AttributeDisplay> list = new List<AttributeDisplay>();
                foreach (KeyValuePair<string, TypeAttribute> i in Attributes.AttributeCollectionDictionary)
                {
                    list.Add(new AttributeDisplay() { AttributeName = i.Value.AttributeName, Weight = i.Value.Weight, Value = i.Value.Value });
                }

                // Sorted by weight, highest first: weights 5, 20 and 10 come out as 20, 10, 5.
                // List.Sort is not stable, so equal weights may appear in any order.
                list.Sort(new Comparison<AttributeDisplay>((AttributeDisplay itm1, AttributeDisplay itm2) =>
                {
                    return itm2.Weight.CompareTo(itm1.Weight);
                }));

                return list;
            }
        }

        /// <summary>
        /// Indicates if the ghost was initialized with a associated control or not. Some ghosts are created to temporarily hold
        /// a TorrovioId until a real ghost is created and TorrovioId is reassigned to that ghost.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsInitialized
        {
            get
            {
                // False only for ghosts made by CreateTempGhost(int), which clears the flag after
                // construction.
                return mInitialized;
            }
        }

        /// <summary>
        /// Current URI.
        /// </summary>
        [ReadOnly(true), DefaultValue("")]
        public string CurrentInstanceUri { get; set; }

        /// <summary>
        /// Defaults to true; only CreateTempGhost(int) sets it to false.
        /// </summary>
        private bool mInitialized = true;

        /// <summary>
        /// Parent ghost.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [ReadOnly(true)]
        public Ghost Parent { get; set; }

        /// <summary>
        /// Get an attribute by name.
        /// </summary>
        /// <param name="attributeName">Attribute name.</param>
        /// <returns>Desired attribute if found; exception thrown if not.</returns>
        public TypeAttribute this[string attributeName]
        {
            get
            {
                // This indexer does not test for the key; callers that expect a name may be
                // missing use GetAttribute instead.
                return Attributes.AttributeCollectionDictionary[attributeName];
            }
        }

        /// <summary>
        /// True if suspended.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [ReadOnly(true), Browsable(false)]
        public bool Suspended
        {
            get
            {
                return mSuspended;
            }

            set
            {
                mSuspended = value;
            }
        }

        /// <summary>
        /// Timestamps are kept as strings formatted in the current culture; both start as
        /// DateTime.MinValue formatted that way.
        /// </summary>
        private string mLatestMatchTimestamp = DateTime.MinValue.ToString();
        private string mLatestLearningTimestamp = DateTime.MinValue.ToString();

        /// <summary>
        /// Time of last successful match on this ghost.
        /// </summary>
        public string LatestMatchTimestamp
        {
            get
            {
                return mLatestMatchTimestamp;
            }

            set
            {
                // The root copy is the last value written by any ghost, not the newest time: if
                // ghost A sets 10:00 and ghost B then sets 09:00, RootGhost holds 09:00.
                mLatestMatchTimestamp = value;
                RootGhost.mLatestMatchTimestamp = value;
            }
        }

        /// <summary>
        /// Time of last attribute addition, modification, or deletion.
        /// </summary>
        public string LatestLearningTimestamp
        {
            get
            {
                return mLatestLearningTimestamp;
            }

            set
            {
                // The root copy behaves as for LatestMatchTimestamp: whichever ghost writes last
                // sets the value on RootGhost.
                mLatestLearningTimestamp = value;
                RootGhost.mLatestLearningTimestamp = value;
            }
        }

        /// <summary>
        /// All child ghosts.
        /// </summary>
        [ReadOnly(true)]
        [JsonConverter(typeof(GhostChildConverter))]
        public IList<Ghost> Children
        {
            get
            {
                // Children are not stored on the ghost; GhostList is asked on each read, so only
                // ghosts registered through CreateGhost appear, and temporary ghosts never do.
                return GhostList.GetChildren(this);
            }
        }

        /// <summary>
        /// Graph
        /// </summary>
        [ReadOnly(true), Browsable(false)]
        [JsonConverter(typeof(GraphConverter))]
        public Graph Graph { get; set; }

        /// <summary>
        /// Event used to update adjacent relative positions on control learning
        /// </summary>
        public event EventHandler<TorrovioIdEventArgs> TorrovioIdChangedEvent;

        /// <summary>
        /// Raise <see cref="TorrovioIdChangedEvent"/>
        /// </summary>
        /// <param name="e">Args (TorrovioId).</param>
        protected virtual void OnTorrovioIdChanged(TorrovioIdEventArgs e)
        {
            // Raised synchronously on the calling thread with this ghost as sender; nothing
            // happens when no handler is attached.
            TorrovioIdChangedEvent?.Invoke(this, e);
        }

        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns>String for this ghost</returns>
        public override string ToString()
        {
            // The root is detected by reference. For any other ghost with FrameworkName "DotNet",
            // automation id 42 and TorrovioId 7 the result is "DotNet.42.TorrovioId:7"; a ghost
            // without an instance shows automation id 0.
            if (this == RootGhost)
            {
                return $"Root:{mAutomationId}.TorrovioId:{TorrovioId}";
            }
            else
            {
                return $"{FrameworkName}.{mAutomationId}.TorrovioId:{TorrovioId}";
            }
        }



        /// <summary>
        /// Indicates if an instance is assigned or not
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool HasInstance
        {
            get
            {
                // Counts the dictionary, not mInstance, and does not lock; it is true as long as
                // at least one instance remains.
                return mInstances.Count > 0;
            }
        }

        /// <summary>
        /// Get Id of this instance.
        /// </summary>
        /// <param name="instance">Instance</param>
        /// <returns>Id of instance if associated with this ghost; returns 0 otherwise.</returns>
        public ulong GetInstanceAutomationId(object instance)
        {
            // The primary is tested first to skip the scan. If neither it nor any entry matches, 0
            // is returned, which RemoveInstance treats as "not attached".
            lock (mInstances.SyncRoot)
            {
                // Test primary instance
                if (instance == mInstance)
                {
                    return mAutomationId;
                }

                // Else look through all instances
                foreach (ulong id in mInstances.Keys)
                {
                    if (mInstances[id] == instance)
                    {
                        return id;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Assign Automation object to ghost.
        /// </summary>
        /// <param name="instance">Automation object.</param>
        /// <returns>True if assigned; false if skipped because it was already assigned.</returns>
        public bool AssignInstance(object instance)
        {
            // A null instance is never attached; the false result is the same as for an instance
            // that is already attached.
            if (instance == null)
            {
                return false;
            }

            // If assigned already then do nothing
            if (InstanceAssigned(instance))
            {
                return false;
            }

            ulong id;
            // The automation id is fetched from the framework before the lock is taken, so the
            // plug-in call does not run under the instance lock.
            id = FrameworkServices.GetAutomationObjectId(instance);

            // The GhostList mapping and this ghost's own dictionary are updated under the same
            // lock, so lookups through this ghost see both changes together.
            lock (mInstances.SyncRoot)
            {
                // Record mapping
                GhostList.AssignInstance(instance, this);

                // Record instance
                mInstances.Add(id, instance);

                // Set GUID and Instance from first instance
                if (mInstances.Count == 1)
                {
                    mInstance = instance;
                    mAutomationId = id;
                    CurrentInstanceUri = FrameworkServices.GetUri(instance).ToString();
                }
                else
                {
                    // Otherwise mark the instance as a clone
                    IsClone = true;
                }
            }

            // Logging happens after the lock is released; IsClone in the message reflects the
            // state just set.
            FrameworkServices.NotifyXrayEvent(key: "InstanceAssigned",
                description: $"Control={FrameworkServices.ObjectToString(instance)}, {id}, Clone={IsClone}",
                severity: TraceLevel.Verbose);

            return true;
        }

        /// <summary>
        /// Remove child instance.
        /// </summary>
        /// <param name="instance">Automation object.</param>
        public void RemoveChildInstance(object instance)
        {
            // Delete relative positions
            if (RelativePositionIndices != null)
            {
                // Called on the parent with a child's instance. Each of the four direction caches
                // drops the instance; a direction whose cache entry is null is skipped.
                RelativePositionIndices[(int)RelativePositionEnum.Left]?.RemoveInstance(instance);
                RelativePositionIndices[(int)RelativePositionEnum.Right]?.RemoveInstance(instance);
                RelativePositionIndices[(int)RelativePositionEnum.Top]?.RemoveInstance(instance);
                RelativePositionIndices[(int)RelativePositionEnum.Bottom]?.RemoveInstance(instance);
            }

            // Remove neighbors
            if (Neighbors != null)
            {
                // Only the list values change while the dictionary is enumerated, not its keys, so
                // the loop stays valid; the child's own entry is removed after the loop.
                foreach (KeyValuePair<object, List<object>> a in Neighbors)
                {
                    // Remove the child instance as a neighbor of other children
                    a.Value?.Remove(instance);
                }

                // Remove the child's neighbors
                Neighbors.Remove(instance);
            }
        }

        /// <summary>
        /// Remove Automation object
        ///  and then remove the ghost if there are no more instances
        /// </summary>
        /// <param name="instance">Automation object.</param>
        public void RemoveInstance(object instance)
        {
            // The lookup takes and releases the lock itself; an id of 0 means the instance is not
            // attached to this ghost, and then nothing is changed or logged.
            ulong id = GetInstanceAutomationId(instance);

            if (id != 0)
            {
                // Under one lock the instance leaves GhostList, this ghost's dictionary and the
                // parent's position and neighbor caches before a replacement primary is chosen.
                lock (mInstances.SyncRoot)
                {
                    // Remove from ghost list
                    GhostList.RemoveInstance(instance);

                    // Remove from dictionary - note: Gmark uses InstanceUsed to determine when all instances are actually dead
                    mInstances.Remove(id);

                    // Remove instance from parent's child RelativePositionIndices
                    Parent?.RemoveChildInstance(instance);

                    // Choose replacement
                    if (mAutomationId == id)
                    {
                        // Removing a non-primary instance leaves the primary alone. Removing the
                        // primary promotes the first remaining key: with ids 11 (primary), 12 and
                        // 13, removing 11 makes 12 the primary.
                        if (mInstances.Count > 0)
                        {
                            // Switch GUID and Instance
                            ulong[] newId = new ulong[mInstances.Count];
                            mInstances.Keys.CopyTo(newId, 0);
                            mAutomationId = newId[0];
                            mInstance = mInstances[mAutomationId];
                            // The URI is refreshed so it always describes the current primary.
                            CurrentInstanceUri = FrameworkServices.GetUri(mInstance).ToString();
                        }
                        else
                        {
                            // No more instances.

                            // Clear instance and GUID
                            mAutomationId = 0;
                            // With no instances left the ghost is empty: Id reads 0 and Instance
                            // is null, and the container caches it held for its children are
                            // dropped below.
                            mInstance = null;
                            CurrentInstanceUri = string.Empty;

                            // Clear cached structures
                            if (RelativePositionIndices != null)
                            {
                                // Each per-direction index is cleared before the list is dropped;
                                // with the cache null, GetRelativePositionOfChild returns -1 until
                                // it is rebuilt.
                                foreach (RelativePositionIndices r in RelativePositionIndices)
                                {
                                    r.Clear();
                                }

                                RelativePositionIndices.Clear();
                                RelativePositionIndices = null;
                            }

                            // Clear cached structures
                            if (Neighbors != null)
                            {
                                // Neighbor lists are emptied and the dictionary dropped, so
                                // GetNeighborOfChild and the neighbor getters return null or -1
                                // until it is rebuilt.
                                foreach (KeyValuePair<object, List<object>> a in Neighbors)
                                {
                                    a.Value.Clear();
                                }

                                Neighbors.Clear();
                                Neighbors = null;
                            }
                        }
                    }
                }

                // Logged after the lock is released, also when the removal left the ghost empty.
                FrameworkServices.NotifyXrayEvent(key: "InstanceRemoved",
                    description: $"Control={FrameworkServices.ObjectToString(instance)}, {id}, Clone={IsClone}",
                    severity: TraceLevel.Verbose);
            }
        }

        /// <summary>
        /// Determine if instance has already been assigned to this ghost
        /// </summary>
        /// <param name="instance">Instance to test</param>
        /// <returns>True if assigned; false if not</returns>
        public bool InstanceAssigned(object instance)
        {
            // The primary is tested first; otherwise every stored instance is compared by
            // reference equality, since both sides are typed object.
            lock (mInstances.SyncRoot)
            {
                // Test primary instance
                if (mInstance == instance)
                {
                    return true;
                }

                // Else look through all instances
                foreach (ulong id in mInstances.Keys)
                {
                    if (mInstances[id] == instance)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Compare a provided control to the attributes in this ghost. This is used to verify that the user didn't scramble attributes between
        /// evaluation for a match and assignment of a TorrovioId.
        /// </summary>
        /// <param name="instance">Instance to compare to existing attributes.</param>
        /// <returns>True match confirmed, false if not.</returns>
        public bool CompareInstance(object instance)
        {
            // Test primary instance
            if (InstanceAssigned(instance))
            {
                // An instance already attached to this ghost matches without any attribute check.
                return true;
            }

            // Else compare attributes
            foreach (KeyValuePair<string, TypeAttribute> attrDictObj in Attributes.AttributeCollectionDictionary)
            {
                string attrName = attrDictObj.Key;
                string attrVal = attrDictObj.Value.Value;

                // If the ghost attribute had no value then it cannot be used for comparison. This permits
                // user to analyze multiple different applications containing just parts of the Desktop
                // application and have all of them be recognized. If this wasn't permitted then just one
                // ghost match for an archive made up of just the child portion of the parent/child window
                // comparison would fail. If the user doesn't want to do this then they just should split
                // the archives into two.
                if (!attrVal.Equals(TypeAttribute.UnassignedValue.ToString()))
                {
                    object val;
                    // An attribute the framework cannot read fails the whole comparison at once
                    // and is logged as an error.
                    if (!FrameworkServices.GetAttributeValue(instance, attrName, out val))
                    {
                        FrameworkServices.NotifyXrayEvent(key: "CompareInstance",
                            description: $"Control={this.ToString()}, " +
                                         $"{FrameworkServices.ObjectToString(instance)}, " +
                                         $"Failed to get value for {attrName} - comparison fails.",
                            severity: TraceLevel.Error);
                        return false;
                    }

                    // The stored value may be the hash of the control's text or the raw text, so
                    // both forms are tried. Only a string val can equal attrVal directly; a boxed
                    // number such as 5 never equals the string "5", so it can match only through
                    // the hash.
                    string hVal = XrayHash.Hash(val.ToString());
                    if (!hVal.Equals(attrVal) && (!val.Equals(attrVal)))
                    {
                        FrameworkServices.NotifyXrayEvent(key: "CompareInstance",
                            description: $"Control={this.ToString()}, " +
                                         $"{FrameworkServices.ObjectToString(instance)}, " +
                                         $" {attrName} - [{attrVal}] different from instance [{hVal}], comparison fails.",
                            severity: TraceLevel.Warning);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Get Automation object
        /// </summary>
        /// <param name="automationId">Automation ID.</param>
        /// <returns>Automation object if found in this ghost; an exception is raised if not found.</returns>
        public object GetInstance(ulong automationId)
        {
            lock (mInstances.SyncRoot)
            {
                // The primary is checked first to skip the lookup in the dictionary.
                if (mAutomationId == automationId)
                {
                    return mInstance;
                }

                return mInstances[automationId];
            }
        }

        /// <summary>
        /// Assign attributes; attributes with a weight of zero are skipped.
        /// </summary>
        /// <param name="attributes">Attribute collection.</param>
        public void AssignAttributes(AttributeCollection attributes)
        {
            foreach (KeyValuePair<string, TypeAttribute> a in attributes.AttributeCollectionDictionary)
            {
                // Zero-weight attributes are never added, so a ghost built here holds only
                // weighted attributes.
                if (a.Value.Weight != 0)
                {
                    AddAttribute(a.Value);
                }
            }
        }
        
        /// <summary>
        /// Add an attribute
        /// </summary>
        /// <param name="attribute">Attribute to add.</param>
        /// <param name="ignoreValidation">True to ignore validation; false otherwise.</param>
        /// <returns>TypeAttribute object on success; null on new attribute EliminatedAttribute.</returns>
        public TypeAttribute AddAttribute(TypeAttribute attribute, bool ignoreValidation = false)
        {
            // clone the attribute - it must be tied to this ghost.
            TypeAttribute newTypeAttribute = attribute.Clone(this, FrameworkServices);

            // Make sure attribute is allowed to be added in the first place. Override if requested
            if (!newTypeAttribute.Validate() && !ignoreValidation)
            {
                if (!EliminatedAttributes.Contains(attribute.AttributeName))
                {
                    EliminatedAttributes.Add(attribute.AttributeName);
                }

                return null;
            }

            // Add to dictionary
            Attributes.AttributeCollectionDictionary.Add(newTypeAttribute.AttributeName, newTypeAttribute);
            // The per-type bucket is created the first time an attribute of that type arrives,
            // then the attribute goes into it as well, keeping the two dictionaries in step.
            if (!Attributes.AttributesByType.ContainsKey(newTypeAttribute.AttributeType))
            {
                Attributes.AttributesByType[newTypeAttribute.AttributeType] = new Dictionary<string, TypeAttribute>();
            }

            Attributes.AttributesByType[newTypeAttribute.AttributeType].Add(newTypeAttribute.AttributeName, newTypeAttribute);

            // Remove from eliminated list, it is there as a temporary measure only
            if (EliminatedAttributes.Contains(attribute.AttributeName))
            {
                EliminatedAttributes.Remove(attribute.AttributeName);
            }

            return newTypeAttribute;
        }

        /// <summary>
        /// Set attribute value.
        /// </summary>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="attributeValue">Attribute value.</param>
        /// <param name="frameworkServices">Framework services.</param>
        /// <returns>True on success; false on failure.</returns>
        public bool SetAttributeValue(string attributeName, object attributeValue, IFrameworkServices frameworkServices)
        {
            TypeAttribute attr;

            // An unknown attribute name fails without changing anything.
            if (!GetAttribute(attributeName, out attr))
            {
                return false;
            }

            // The value is passed to the attribute in its string form; how it is applied depends
            // on the attribute subclass.
            string value = attributeValue.ToString();

            // Perform using the logic that the attribute subclass provides
            bool result = attr.SetValue(value);

            // If successful the attribute is eliminated
            if (result)
            {
                // When the attribute accepts the value it is removed from this ghost through
                // RemoveAttribute, which records it in EliminatedAttributes and counts the
                // elimination.
                RemoveAttribute(attr);
            }

            return result;
        }

        /// <summary>
        /// Get attribute from dictionary.
        /// </summary>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="typeAttribute">Returned type attribute.</param>
        /// <returns>True on success; false on failure.</returns>
        public bool GetAttribute(string attributeName, out TypeAttribute typeAttribute)
        {
            if (Attributes.AttributeCollectionDictionary.TryGetValue(attributeName, out typeAttribute))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get attribute value.
        /// </summary>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="value">Returned value.</param>
        /// <returns>True on success; false on failure.</returns>
        public bool GetAttributeValue(string attributeName , out string value)
        {
            value = null;

            // "Type" is a pseudo-attribute answered from SupportedTypeName, ahead of any stored
            // attribute of that name; the comparison is ordinal and case-sensitive, so "type"
            // falls through to the dictionary.
            if (attributeName.Equals("Type"))
            {
                value = SupportedTypeName;
                return true;
            }

            TypeAttribute attr;
            if (!GetAttribute(attributeName , out attr))
            {
                return false;
            }

            value = attr.Value;
            return true;
        }

        /// <summary>
        /// Remove an attribute.
        /// </summary>
        /// <param name="attribute">Type attribute to remove.</param>
        public void RemoveAttribute(TypeAttribute attribute)
        {
            // An attribute that is not present leaves everything unchanged, with no statistics or
            // event.
            if (Attributes.AttributeCollectionDictionary.ContainsKey(attribute.AttributeName))
            {
                Attributes.AttributeCollectionDictionary.Remove(attribute.AttributeName);

                // Removal from both dictionaries keeps the by-name and by-type views consistent.
                if (Attributes.AttributesByType.ContainsKey(attribute.AttributeType))
                {
                    Attributes.AttributesByType[attribute.AttributeType].Remove(attribute.AttributeName);
                }

                // Jira 732: Later on the EliminatedAttribute was calling Add with the same attribute name
                // causing an exception. This was only happening on the deepest child (internal frame) in the database.
                if (!EliminatedAttributes.Contains(attribute.AttributeName))
                {
                    EliminatedAttributes.Add(attribute.AttributeName);
                }

                // For statistics
                Statistics.Instance.TotalAttributeEliminations += 1;

                // Each actual removal is reported as a verbose event naming this ghost and the
                // attribute.
                FrameworkServices.NotifyXrayEvent(key: "AttributeEliminated",
                    description: $"Control={this.ToString()}, Attribute={attribute}",
                    severity: TraceLevel.Verbose);
            }
        }

        /// <summary>
        /// Remove attributes.
        /// </summary>
        /// <param name="attributeNames">Attributes to remove.</param>
        public void RemoveAttributes(IEnumerable<string> attributeNames)
        {
            // Names not present on this ghost are skipped silently; each one found goes through
            // RemoveAttribute with its statistics and event.
            foreach (string a in attributeNames)
            {
                TypeAttribute typeAttribute;

                if (Attributes.AttributeCollectionDictionary.TryGetValue(a, out typeAttribute))
                {
                    RemoveAttribute(typeAttribute);
                }
            }
        }

        /// <summary>
        /// Sync attributes with a dictionary. "Client server" type of interface where the dictionary is the source
        /// of truth.
        /// </summary>
        /// <param name="tad">Dictionary containing attributes and their weights.</param>
        /// <returns>True if changed; false otherwise.</returns>
        public bool UpdateAttributes(TypeAttributeDictionary tad)
        {
            // The dictionary is the source of truth. Example: the ghost holds A(5), B(3) and D(1),
            // and the dictionary gives A(5), B(0), C(2); D is deleted in the first pass, B removed
            // for zero weight, A left as is, C added, and true is returned.
            bool changed = false;
            AttributeCollection ac = tad.GetCurrentAttributes(SupportedTypeName, AssemblyQualifiedTypeName);

            // Remove attributes that are not in the dictionary
            List<TypeAttribute> deleteList = new List<TypeAttribute>();
            // Deletions are collected first and applied after the loop, because removing entries
            // from the dictionary being enumerated would break the enumeration.
            foreach (KeyValuePair<string, TypeAttribute> dictObj in Attributes.AttributeCollectionDictionary)
            {
                if (!ac.AttributeCollectionDictionary.ContainsKey(dictObj.Key))
                {
                    deleteList.Add(dictObj.Value);
                }
            }

            // Unlike RemoveAttribute, these deletions do not record the name in
            // EliminatedAttributes, count statistics or raise an event.
            foreach (TypeAttribute a in deleteList)
            {
                if (Attributes.AttributesByType.ContainsKey(a.AttributeType))
                {
                    Attributes.AttributesByType[a.AttributeType].Remove(a.AttributeName);
                }
                Attributes.AttributeCollectionDictionary.Remove(a.AttributeName);

                changed = true;
            }

            // Second pass, over the dictionary's attributes: zero weight removes, an existing
            // attribute takes the new weight, and a missing one is added unless it was eliminated.
            foreach (KeyValuePair<string, TypeAttribute> nattrDictObj in ac.AttributeCollectionDictionary)
            {
                if (nattrDictObj.Value.Weight == 0)
                {
                    // Remove attributes with a weight of zero. These are attributes for which there
                    // was no value now or at time of learning. (learning a change in background).
                    if (Attributes.AttributeCollectionDictionary.ContainsKey(nattrDictObj.Value.AttributeName))
                    {
                        // Zero weight removes the attribute from both views; the removal counts as
                        // a change.
                        Attributes.AttributesByType[nattrDictObj.Value.AttributeType].Remove(nattrDictObj.Value.AttributeName);
                        Attributes.AttributeCollectionDictionary.Remove(nattrDictObj.Value.AttributeName);
                        changed = true;
                    }
                }
                else
                {
                    TypeAttribute attr;
                    // If attribute is already in ghost just update the weight otherwise create a new attribute
                    if (GetAttribute(nattrDictObj.Key, out attr))
                    {
                        // Changes weight only but chain invokes known mechanisms for updating the weight
                        if (attr.Weight != nattrDictObj.Value.Weight)
                        {
                            changed = true;
                        }

                        attr.Weight = nattrDictObj.Value.Weight;
                    }
                    else
                    {
                        // Skip ones that have been eliminated for a specific reason such as duplicates - and a flag on attribute eliminated
                        if (!EliminatedAttributes.Contains(nattrDictObj.Key))

                        {
                            // Override value so that it will produce a false match - for "Binary" control at least
                            nattrDictObj.Value.Value = TypeAttribute.UnassignedValue.ToString();
                            // A newly learned attribute is added with the unassigned value, so
                            // CompareInstance skips it until it gets a real value; AddAttribute
                            // still validates it.
                            AddAttribute(nattrDictObj.Value);
                            changed = true;
                        }
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Find relative position of child in container.
        /// </summary>
        /// <param name="direction">Direction; left=0, right=1, etc.</param>
        /// <param name="child">Child automation object.</param>
        /// <returns>Relative position index if found; -1 otherwise.</returns>
        public int GetRelativePositionOfChild(int direction, object child)
        {
            // Not initialized?
            if (RelativePositionIndices == null)
            {
                // No cache means no positions have been computed for this container's children.
                return -1;
            }

            // Only directions from Left to Bottom are indexed; anything outside, such as 4 or -1,
            // returns -1.
            if ((direction < (int)RelativePositionEnum.Left) ||
                (direction > (int)RelativePositionEnum.Bottom))
            {
                return -1;
            }

            // The result is the child's index in that direction's cache, returned as
            // IndexOfInstance gives it.
            if (child == null)
            {
                return -1;
            }

            // Return relative position.
            return RelativePositionIndices[direction].IndexOfInstance(child);
        }

        /// <summary>
        /// Get neighbor of child
        /// </summary>
        /// <param name="index">Direction; left=0, right=1, etc.</param>
        /// <param name="child">Child automation object.</param>
        /// <returns>Neighbor; null if not found.</returns>
        public object GetNeighborOfChild(int index, object child)
        {
            // Not initialized?
            if (Neighbors == null)
            {
                return null;
            }

            // Only the four directions 0 to 3 are valid; e.g. the default NeighborDirectionUsed of
            // -1 returns null here.
            if ((index < 0) ||
                (index > 3))
            {
                return null;
            }

            if (child == null)
            {
                return null;
            }

            // Each child maps to a list indexed by direction, so element 1 holds the child's right
            // neighbor under the doc's left=0, right=1 order.
            object neighbor = Neighbors[child][index];

            if (neighbor == null)
            {
                return null;
            }

            // Return neighbor.
            return neighbor;
        }

        /// <summary>
        /// Get resolved neighboor ghost
        /// </summary>
        /// <returns>Neighbor; null if not found.</returns>
        public Ghost GetResolvedNeighbor()
        {
            // The neighbor cache lives on the parent, so a ghost with no parent or an unbuilt
            // cache has no resolved neighbor.
            if (Parent?.Neighbors == null)
            {
                return null;
            }

            if (!Parent.Neighbors.ContainsKey(Instance))
            {
                return null;
            }

            // The direction comes from NeighborDirectionUsed, which FindGhostWithNeighbor sets;
            // while it is still -1, the lookup returns null.
            object neighbor = Parent.GetNeighborOfChild(NeighborDirectionUsed, Instance);

            if (neighbor == null)
            {
                return null;
            }

            // The neighbor object is turned back into its ghost; an unregistered neighbor yields
            // null.
            return GhostList.GetGhost(neighbor);
        }

        /// <summary>
        /// Updates <see cref="ContainerControlIdentifier"/>, <see cref="LeftRelativePosition"/>, and other RP's used for determining parent/child ghost match.
        /// </summary>
        /// <param name="changedValue">Inform Intrinsics that there was a change in the value they return.</param>
        public void UpdateIntrinsics(bool changedValue)
        {
            // If no instance then nothing to do
            if (!HasInstance)
            {
                // Without an instance there is no control to measure, so the stored intrinsic
                // values are left as they are.
                return;
            }

            // If no parent, then there is nothing more to do
            if (Parent == null)
            {
                // Top-level ghosts have the root as parent and pass this check; only a ghost with
                // no parent at all (the root, or an unlinked one) stops here.
                return;
            }

            // Each Update reports whether its value changed, and any change sets modified so one
            // timestamp covers the whole refresh.
            bool modified = false;

            // Container control identifier
            if (ContainerControlIdentifier.Update(changedValue))
            {
                // A changed container identifier may change the label the framework derives, so
                // DefaultLabel is fetched again from the primary instance.
                modified = true;

                // Control ID may have changed so fetch new label
                DefaultLabel = FrameworkServices.GetDefaultLabel(Instance);

                Log.Verbose($"{ClassName}.{"UpdateIntrinsics"}: ControlId after update='{ContainerControlIdentifier.Value}'");
            }

            // Left relative position
            if (LeftRelativePosition.Update(changedValue))
            {
                modified = true;
            }

            // Right relative position
            if (RightRelativePosition.Update(changedValue))
            {
                modified = true;
            }

            // Top relative position
            if (TopRelativePosition.Update(changedValue))
            {
                modified = true;
            }

            // Bottom relative position
            if (BottomRelativePosition.Update(changedValue))
            {
                modified = true;
            }

            // Any change stamps LatestLearningTimestamp, which also updates the root; neighbor
            // intrinsics are refreshed separately by UpdateNeighborIntrinsics.
            if (modified)
            {
                LatestLearningTimestamp = DateTime.Now.ToString();
                Log.Verbose($"{ClassName}.{"UpdateIntrinsics"}: " +
                        $"left rp: {LeftRelativePosition.Value}  right rp: {RightRelativePosition.Value}");
            }
        }

        /// <summary>
        /// Update left, right, top, bottom neighbor intrinsics
        /// </summary>
        /// <param name="changedValue">Inform Intrinsics that there was a change in the value they return.</param>
        public void UpdateNeighborIntrinsics(bool changedValue)
        {
            // If no instance then nothing to do
            if (!HasInstance)
            {
                // Same preconditions as UpdateIntrinsics: an instance to look up and a parent
                // holding the neighbor cache.
                return;
            }

            // If no parent, then there is nothing more to do
            if (Parent == null)
            {
                return;
            }

            bool modified = false;

            // Left neighbor
            if (LeftNeighbor.Update(changedValue))
            {
                modified = true;
            }

            // Right neighbor
            if (RightNeighbor.Update(changedValue))
            {
                modified = true;
            }

            // Top neighbor
            if (TopNeighbor.Update(changedValue))
            {
                modified = true;
            }

            // Bottom neighbor
            if (BottomNeighbor.Update(changedValue))
            {
                modified = true;
            }

            // A change stamps the learning time, which also reaches the root through the setter.
            if (modified)
            {
                LatestLearningTimestamp = DateTime.Now.ToString();
            }

            // Unlike UpdateIntrinsics, the neighbor values are logged on every call, changed or
            // not.
            Log.Verbose($"{ClassName}.{"UpdateNeighborIntrinsics"}: {this} " +
                    $"Left neighbor: {LeftNeighbor.Value}, Right neighbor: {RightNeighbor.Value}," +
                    $"Top neighbor: {TopNeighbor.Value}, Bottom neighbor: {BottomNeighbor.Value}"
                    );
        }

        /// <summary>
        /// Create intrinsics. Necessary for old archives in which this structure was not serialized.
        /// </summary>
        public void SetupIntrinsics()
        {
            // Each intrinsic pairs a name, a getter on this ghost and a starting value; calling
            // this again replaces all nine objects, so any values they held are lost.
            ContainerControlIdentifier = new Intrinsic<string>("ContainerControlIdentifier", GetContainerControlIdentifier, String.Empty);
            LeftRelativePosition = new Intrinsic<int>("LeftRelativePosition", GetLeftRelativePosition, 0);
            RightRelativePosition = new Intrinsic<int>("RightRelativePosition", GetRightRelativePosition, 0);
            TopRelativePosition = new Intrinsic<int>("TopRelativePosition", GetTopRelativePosition, 0);
            BottomRelativePosition = new Intrinsic<int>("BottomRelativePosition", GetBottomRelativePosition, 0);
            LeftNeighbor = new Intrinsic<int>("LeftNeighbor", GetLeftNeighbor, 0);
            RightNeighbor = new Intrinsic<int>("RightNeighbor", GetRightNeighbor, 0);
            TopNeighbor = new Intrinsic<int>("TopNeighbor", GetTopNeighbor, 0);
            BottomNeighbor = new Intrinsic<int>("BottomNeighbor", GetBottomNeighbor, 0);
        }

        private object GetContainerControlIdentifier()
        {
            // The container identifier is read from the primary instance.
            return FrameworkServices.GetContainerUniqueIdentifier(Instance);
        }

        /// <summary>
        /// Get left relative position.
        /// </summary>
        /// <returns>Left relative position.</returns>
        public object GetLeftRelativePosition()
        {
            // A null parent gives null; otherwise the boxed index from the parent's cache, or -1
            // when that cache is missing or the instance is not indexed.
            return Parent?.GetRelativePositionOfChild((int)RelativePositionEnum.Left, Instance);
        }

        private object GetRightRelativePosition()
        {
            // Same as the left position, but read from the parent's right-direction cache.
            return Parent?.GetRelativePositionOfChild((int)RelativePositionEnum.Right, Instance);
        }

        private object GetTopRelativePosition()
        {
            // Same lookup in the parent's top-direction cache.
            return Parent?.GetRelativePositionOfChild((int)RelativePositionEnum.Top, Instance);
        }

        private object GetBottomRelativePosition()
        {
            // Same lookup in the parent's bottom-direction cache.
            return Parent?.GetRelativePositionOfChild((int)RelativePositionEnum.Bottom, Instance);
        }

        /// <summary>
        /// Find a ghost in the specified parent that has the specified TorrovioId as a neighbor per the direction provided.
        /// </summary>
        /// <param name="parent">Parent to search.</param>
        /// <param name="torrovioId">TorrovioId of the child.</param>
        /// <param name="direction">0,1,2,3 (left,right,top,bottom).</param>
        /// <returns>The requested child or null if it is not found.</returns>
        public static Ghost FindGhostWithNeighbor(Ghost parent, int torrovioId, int direction)
        {
            // Children are scanned in GhostList order and the first child whose stored neighbor in
            // the given direction has this TorrovioId is returned; an unknown direction matches no
            // case and yields null.
            for (int i = 0; i < parent.Children.Count; i++)
            {
                Ghost child = parent.Children[i];
                // NeighborDirectionUsed is written on every child visited, not only the match, so
                // GetResolvedNeighbor on the returned child reads the same direction; children
                // checked earlier keep it too.
                child.NeighborDirectionUsed = direction;

                switch (direction)
                {
                    case (int)NeighborEnum.Left:
                        // The comparison uses the stored intrinsic Value, not a fresh lookup, so
                        // it reflects the last UpdateNeighborIntrinsics.
                        if (child.LeftNeighbor.Value == torrovioId)
                        {
                            return child;
                        }
                        break;

                    case (int)NeighborEnum.Top:
                        if (child.TopNeighbor.Value == torrovioId)
                        {
                            return child;
                        }
                        break;

                    case (int)NeighborEnum.Right:
                        if (child.RightNeighbor.Value == torrovioId)
                        {
                            return child;
                        }
                        break;

                    case (int)NeighborEnum.Bottom:
                        if (child.BottomNeighbor.Value == torrovioId)
                        {
                            return child;
                        }
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Level 2 unresolved left neighbor
        /// </summary>
        /// <returns>Torrovio Id of left neighbor</returns>
        private object GetLeftNeighbor()
        {
            // -1 is returned for every kind of miss: no parent or cache, this instance not in the
            // cache, no left neighbor, or a neighbor with no registered ghost.
            if (Parent?.Neighbors == null)
            {
                return -1;
            }

            if (!Parent.Neighbors.ContainsKey(Instance))
            {
                return -1;
            }

            object neighbor = Parent.GetNeighborOfChild((int)NeighborEnum.Left, Instance);

            if (neighbor == null)
            {
                return -1;
            }

            // Find ghost for this control
            Ghost ghost = GhostList.GetGhost(neighbor);

            if (ghost == null)
            {
                return -1;
            }

            // The neighbor is reported by its TorrovioId, so the value survives across sessions,
            // unlike the object reference.
            return ghost.TorrovioId;
        }

        /// <summary>
        /// Level 2 unresolved right neighbor
        /// </summary>
        /// <returns>TorrovioId of right neighbor</returns>
        private object GetRightNeighbor()
        {
            // Same -1 rules as the left neighbor, applied to the right direction.
            if (Parent?.Neighbors == null)
            {
                return -1;
            }

            if (!Parent.Neighbors.ContainsKey(Instance))
            {
                return -1;
            }

            object neighbor = Parent.GetNeighborOfChild((int)NeighborEnum.Right, Instance);

            if (neighbor == null)
            {
                return -1;
            }

            // Find ghost for this control
            Ghost ghost = GhostList.GetGhost(neighbor);

            if (ghost == null)
            {
                return -1;
            }

            // Returned boxed as object, as the Intrinsic getter delegate expects.
            return ghost.TorrovioId;
        }

        /// <summary>
        /// Level 2 unresolved top neighbor
        /// </summary>
        /// <returns>TorrovioId of top neighbor</returns>
        private object GetTopNeighbor()
        {
            // Same -1 rules as the left neighbor, applied to the top direction.
            if (Parent?.Neighbors == null)
            {
                return -1;
            }

            if (!Parent.Neighbors.ContainsKey(Instance))
            {
                return -1;
            }

            object neighbor = Parent.GetNeighborOfChild((int)NeighborEnum.Top, Instance);

            if (neighbor == null)
            {
                return -1;
            }

            // Find ghost for this control
            Ghost ghost = GhostList.GetGhost(neighbor);

            if (ghost == null)
            {
                return -1;
            }

            return ghost.TorrovioId;
        }

        /// <summary>
        /// Level 2 unresolved bottom neighbor
        /// </summary>
        /// <returns>TorrovioId of bottom neighbor</returns>
        private object GetBottomNeighbor()
        {
            // Same -1 rules as the left neighbor, applied to the bottom direction.
            if (Parent?.Neighbors == null)
            {
                return -1;
            }

            if (!Parent.Neighbors.ContainsKey(Instance))
            {
                return -1;
            }

            object neighbor = Parent.GetNeighborOfChild((int)NeighborEnum.Bottom, Instance);

            if (neighbor == null)
            {
                return -1;
            }
            // Find ghost for this control
            Ghost ghost = GhostList.GetGhost(neighbor);

            if (ghost == null)
            {
                return -1;
            }

            // Yields the bottom neighbor's TorrovioId for the BottomNeighbor intrinsic.
            return ghost.TorrovioId;
        }
    }
}
