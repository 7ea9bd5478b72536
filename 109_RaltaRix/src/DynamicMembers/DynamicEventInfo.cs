/*
 * Exposes an event defined at run time as a reflection EventInfo, with its own list of subscriber
 * delegates, and forwards a real event on a target object to those subscribers. SetServicingEvent
 * attaches a generated relay object to the target's event. When that event fires, the relay calls
 * GenericEventReceived, which invokes each distinct subscriber once with the event's arguments.
 * Custom attributes live in the member provider's DynamicMembers store, so Initialize must run
 * before attributes can be read or added. The definition round-trips as an "Event" XML element
 * through Serialize and Deserialize, and CodeDomData or OnPostDeserialize reload it from that XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using IServiceProvider = System.IServiceProvider;

namespace RaltaRix.DynamicMembers
{
    [DesignerSerializer(typeof(RaltaRix.Serialization.CodeDom.CodeDomDataSerializer), typeof(CodeDomSerializer))]
	public class DynamicEventInfo : EventInfo, IDynamicEventInfo, IDynamicMember, IPostRuntimeDeserialization, ITorrovioMember, ICustomSerialization, IMutableMember, ICodeDomDataProvider
	{
		/// <summary>
		/// One relay factory serves every instance, so SetServicingEvent locks on it while it
		/// creates and wires relay objects.
		/// </summary>
		static DynamicEventInfo()
		{
			mEventHandlerTypeFactory = new EventHandlerTypeFactory("DynamicEventInfo");
		}

		#region Member Variables

		/// <summary>
		/// Null until Initialize runs; while null, attribute lookups return an empty array and
		/// AddAttribute does nothing.
		/// </summary>
		private IDynamicMemberProvider mMemberProvider = null;
		/// <summary>
		/// The real event on the target that this member currently relays; each successful
		/// SetServicingEvent replaces it.
		/// </summary>
		private EventInfo mEventInfo = null;
		private string mName;
		private MemberVisibilityLevel mVisibility = MemberVisibilityLevel.DefaultOn;
		private List<Attribute> mAttributes = new List<Attribute>();
		/// <summary>
		/// All subscribers as one multicast delegate, or null when there are none, since
		/// Delegate.Combine and Delegate.Remove treat null as an empty list.
		/// </summary>
		private Delegate mEvent;
		private Type mEventHandlerType;
		private Delegate mGenericEventHandler;
		private string mSource;
		private string mBlockTypeName;
		/// <summary>
		/// Display name changed by Rename while mName stays fixed; AliasName falls back to mName
		/// when this is null or empty.
		/// </summary>
		private string mAliasName;
		private string mCodeDomData;

		private static EventHandlerTypeFactory mEventHandlerTypeFactory;

		#endregion

		#region Constructors

		/// <summary>DynamicEventInfo constructor</summary>
		public DynamicEventInfo()
		{
		}

	  /// <summary>DynamicEventInfo constructor</summary>
	  public DynamicEventInfo(string name, Type eventHandlerType, MemberVisibilityLevel visibility)
		{
			mName = name;
			mEventHandlerType = eventHandlerType;
			mVisibility = visibility;
		}

		#endregion

		#region Properties

		public string Source
		{
			get { return mSource; }
			set { mSource = value; }
		}

		/// <summary>Block Name from which this event originated</summary>
		[DefaultValue("")]
		public string BlockTypeName
		{
			get { return mBlockTypeName; }
			set { mBlockTypeName = value; }
		}

	  #endregion

	  #region Methods

		/// <summary>Provides a standard string description of the object.</summary>
		/// <returns>A <see cref="System.String"/> containing the name of the object.</returns>
		public override string ToString()
		{
			return Name;
		}

		#endregion

		#region EventInfo Implementation

		public override EventAttributes Attributes
		{
			get { return EventAttributes.None; }
		}

		/// <summary>
		/// Both DeclaringType and ReflectedType report the runtime type of this member object, not
		/// the type of the provider or the target.
		/// </summary>
		public override Type DeclaringType
		{
			get { return this.GetType(); }
		}

		/// <summary>
		/// Attributes are looked up in the provider's DynamicMembers store, keyed by this member,
		/// and inherit is ignored.
		/// </summary>
		public override object[] GetCustomAttributes(bool inherit)
		{
			if (mMemberProvider == null || mMemberProvider.DynamicMembers == null)
				return new object[0];

			return mMemberProvider.DynamicMembers.GetCustomAttributes(this);
		}

		public override object[] GetCustomAttributes(Type attributeType, bool inherit)
		{
			if (mMemberProvider == null || mMemberProvider.DynamicMembers == null)
				return new object[0];

			return mMemberProvider.DynamicMembers.GetCustomAttributes(this, attributeType);
		}

      /// <summary>
      /// Both accessors resolve this class's private AddEvent and RemoveEvent, so subscribing
      /// through reflection adds to mEvent; nonPublic is ignored.
      /// </summary>
      public override MethodInfo GetAddMethod(bool nonPublic)
      {
         return this.GetType().GetMethod("AddEvent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      }

      public override MethodInfo GetRemoveMethod(bool nonPublic)
      {
         return this.GetType().GetMethod("RemoveEvent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      }

      public override MethodInfo GetRaiseMethod(bool nonPublic)
      {
         return this.GetType().GetMethod("Raise");
      }

      public override bool IsDefined(Type attributeType, bool inherit)
		{
			return false;
		}

		public override string Name
		{
			get { return this.mName; }
		}

		public override Type ReflectedType
		{
			get { return this.GetType(); }
		}

		/// <summary>
		/// target is ignored: the handler joins this member's own list and runs whenever the
		/// serviced event fires on the bound target.
		/// </summary>
		public void AddEventHandler(object target, Delegate handler)
		{
			this.AddEvent(handler);
		}

		public void RemoveEventHandler(object target, Delegate handler)
		{
			this.RemoveEvent(handler);
		}

		#endregion

		#region AddEvent Implementation

		/// <summary>
		/// eventType and instance are unused, so subscribers receive only args. DynamicInvoke
		/// throws when a subscriber's parameters do not match args, and that exception stops the
		/// remaining subscribers.
		/// </summary>
		private void GenericEventReceived(Type eventType, object instance, object[] args)
		{
			if (mEvent != null)
			{
				// get the unique set of event handlers to ensure handlers aren't doubled due to assingments of wrapped events
				// can result in duplicate assigning, but if we can't unassign the extra one, we need to dedup it before firing
				Delegate[] list = mEvent.GetInvocationList().Distinct().ToArray();
				foreach (Delegate del in list)
				{
					del.DynamicInvoke(args);
				}
			}
		}

		/// <summary>
		/// Combining with a null mEvent yields value itself; Remove drops the last matching entry
		/// and returns null once the list is empty.
		/// </summary>
		private void AddEvent(Delegate value)
		{
			mEvent = Delegate.Combine(mEvent, value);
		}

		private void RemoveEvent(Delegate value)
		{
			mEvent = Delegate.Remove(mEvent, value);
		}

		/// <summary>
		/// A null target or event info leaves the member unchanged. The handler type may change
		/// only to plain EventHandler or to the same type. For example, a member typed for
		/// CancelEventHandler accepts a CancelEventHandler event or an EventHandler event, but
		/// throws for a KeyEventHandler event.
		/// </summary>
		public void SetServicingEvent(object target, EventInfo newEventInfo)
		{
			if (target == null)
				return;

			if (newEventInfo == null)
				return;

		   IComponent comp = mMemberProvider;
			if (mEventHandlerType != null && newEventInfo.EventHandlerType != typeof(EventHandler) && mEventHandlerType != newEventInfo.EventHandlerType)
				throw new InvalidOperationException("Cannot change Handler signature of dynamic event.");

			// Only bind the handler when the component is sited and not in design mode.
			if (comp.Site != null && !comp.Site.DesignMode)
			{
				// The factory builds a relay for this event and target. A delegate of the event's
				// own handler type, bound to the relay's handler method, is attached to the
				// target, and GenericEventReceived subscribes to the relay's received event.
				lock (mEventHandlerTypeFactory)
				{
					object geh = mEventHandlerTypeFactory.GetEventHandler(newEventInfo, target);

					mGenericEventHandler = Delegate.CreateDelegate(newEventInfo.EventHandlerType, geh, mEventHandlerTypeFactory.EventHandlerMethodName);
					newEventInfo.AddEventHandler(target, mGenericEventHandler);

					Delegate handler = new GenericEventHandler(GenericEventReceived);
					EventInfo ei = geh.GetType().GetEvent(mEventHandlerTypeFactory.EventReceivedEventName);
					ei.AddEventHandler(geh, handler);
				}
			}

			// Recorded even when unsited or in design mode, so the handler type follows the latest
			// servicing event whether or not it was wired.
			mEventInfo = newEventInfo;
			mEventHandlerType = mEventInfo.EventHandlerType;
		}

		public Type EventHandlerType
		{
			get { return mEventHandlerType; }
		}

		#endregion

		#region IDynamicEventInfo Members

		/// <summary>
		/// Any other provider causes an InvalidCastException, and the previous provider stays in
		/// place.
		/// </summary>
		public void Initialize(IDynamicMemberProvider memberProvider)
		{
			if (!(memberProvider is IDynamicEventHandler) && !(memberProvider is ComponentTypeInfo))
				throw new InvalidCastException("Member Provider must suppport IDynamicEventHandler interface for dynamic events.");

          mMemberProvider = memberProvider;
		}

		#endregion

		#region IPostRuntimeDeserialization Members

      /// <summary>
      /// Moving to the first child puts the navigator on the root Event element, so Deserialize
      /// reads that element's attributes.
      /// </summary>
      public void OnPostDeserialize(IServiceProvider serviceProvider)
      {
         if (String.IsNullOrEmpty(this.mCodeDomData))
         {
            return;
         }

         StringReader sr = new StringReader(this.mCodeDomData);
         XPathDocument doc = new XPathDocument(sr);
         XPathNavigator nav = doc.CreateNavigator();
         nav.MoveToFirstChild();
         this.Deserialize(nav, serviceProvider);

      }
		#endregion

		#region IDynamicMember Members

		/// <summary>
		/// The attribute goes to the provider's DynamicMembers store, not to mAttributes, and
		/// nothing is stored until a provider with a store is set.
		/// </summary>
		public void AddAttribute(Attribute attribute)
		{
			if (mMemberProvider != null && mMemberProvider.DynamicMembers != null)
				mMemberProvider.DynamicMembers.AddCustomAttribute(this, attribute);
		}

		public MemberVisibilityLevel Visibility
		{
			get { return mVisibility; }
			set { mVisibility = value; }
		}

		public IDynamicMemberProvider MemberProvider
		{
			get { return mMemberProvider; }
		}


		/// <summary>
		/// mEventHandlerType must be set, because its FullName is read unconditionally. The element
		/// is created by document but not appended to it.
		/// </summary>
		public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
		{
			// create node
			XmlElement node = document.CreateElement(name);

			// set type
			XmlAttribute attrib = document.CreateAttribute("dynamicType");
			attrib.Value = "Event";
			node.Attributes.Append(attrib);

			// set name
			attrib = document.CreateAttribute("name");
			attrib.Value = mName;
			node.Attributes.Append(attrib);

			// set alias name
			attrib = document.CreateAttribute("aliasName");
			attrib.Value = mAliasName;
			node.Attributes.Append(attrib);

			// set visibility
			attrib = document.CreateAttribute("visibility");
			attrib.Value = mVisibility.ToString();
			node.Attributes.Append(attrib);

			// set source
			attrib = document.CreateAttribute("source");
			attrib.Value = mSource;
			node.Attributes.Append(attrib);

			// set blocktypename
			attrib = document.CreateAttribute("blockTypeName");
			attrib.Value = mBlockTypeName;
			node.Attributes.Append(attrib);

			// set event handler type
			attrib = document.CreateAttribute("eventHandlerType");
			attrib.Value = mEventHandlerType.FullName;
			node.Attributes.Append(attrib);

			return node;
		}

		/// <summary>
		/// Reads back the attributes that Serialize writes. An empty or missing aliasName falls
		/// back to name, and a missing visibility keeps the current value. An unknown visibility
		/// makes Enum.Parse throw, and an unresolvable handler type throws because GetType is asked
		/// to throw.
		/// </summary>
		public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
		{
			if (navigator == null)
				throw new ArgumentNullException("navigator");

			if (serviceProvider == null)
				throw new ArgumentNullException("serviceProvider");

			ITypeResolutionService tr = serviceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
			if (tr == null)
				throw new ServiceNotAvailableException(typeof(ITypeResolutionService));

			// get name
			mName = SerializationHelper.GetAttributeValue(navigator, "name", null);

			// get aliasName
			string aliasName = SerializationHelper.GetAttributeValue(navigator, "aliasName", null);
			if (aliasName != null && aliasName.Length > 0)
				this.mAliasName = aliasName;
			else
				this.mAliasName = mName;

			// set visibility
			string visibility = SerializationHelper.GetAttributeValue(navigator, "visibility", null);
			if (visibility != null && visibility.Length > 0)
				this.Visibility = (MemberVisibilityLevel) Enum.Parse(typeof(MemberVisibilityLevel), visibility);

			// set source
			mSource = SerializationHelper.GetAttributeValue(navigator, "source", null);

			// set block type name
			mBlockTypeName = SerializationHelper.GetAttributeValue(navigator, "blockTypeName", null);

			// set event handler type
			mEventHandlerType = tr.GetType(SerializationHelper.GetAttributeValue(navigator, "eventHandlerType", null), true);
		}

		#endregion

		public string AliasName
		{
			get
			{
				if (String.IsNullOrEmpty(this.mAliasName))
					return Name;
				else
					return mAliasName;
			}
		}

		public event EventHandler<MemberRenameEventArgs> MemberRenamed;

		public event EventHandler<MemberChangedEventArgs> MemberChanged;

		/// <summary>
		/// Only the alias changes, so Name keeps its original value. Only the empty string is
		/// rejected. MemberRenamed subscribers receive the previous alias, which is null if no
		/// alias was ever set.
		/// </summary>
		protected internal void Rename(string newName)
		{
			if (newName == string.Empty)
				throw new ApplicationException("Dynamic method must have a name at least one character long.");
					  
			string oAliasName = this.mAliasName;

			this.mAliasName = newName;

			if (MemberRenamed != null)
			{
				// Always use the unique id in case the name or type are changed since this was created.
				ComponentIdentity componentIdentity = ExtendedProperty.GetUniqueId(mMemberProvider);
				
				MemberRenameEventArgs args = new MemberRenameEventArgs(oAliasName, newName, this, componentIdentity , mMemberProvider);
				MemberRenamed(this, args);
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
		public string CodeDomData 
		{
			get
			{
				return this.mCodeDomData;
			}
			// The incoming text is decompressed before it is stored, so the getter returns plain
			// XML. Only the root Event element's name is applied here; the other attributes wait
			// for OnPostDeserialize.
			set
			{
				if ( !String.IsNullOrEmpty(value) )
				   value = RaltaRix.Utils.Compressor.DecompressFromXmlString(value);

            this.mCodeDomData = value;
				if ( String.IsNullOrEmpty(value) )
					return;

				// then deal with the name
				XmlDocument xDoc = new XmlDocument();
				xDoc.LoadXml(value);
				XmlNode node = xDoc.SelectSingleNode("Event");

				XmlAttribute attr = node.Attributes["name"];
				if ( attr != null )
					mName = attr.Value;
			}
		}

		/// <summary>
		/// Returns uncompressed XML and uses the provider's Site as the service provider, so a
		/// provider must be set first.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
		public string SerializeCodeDomData()
		{
		   XmlDocument xDoc = new XmlDocument();
		   XmlElement element = this.Serialize(xDoc, "Event", mMemberProvider.Site);
		   if ( element == null )
				return string.Empty;

			return element.OuterXml;
		}
	}
}
