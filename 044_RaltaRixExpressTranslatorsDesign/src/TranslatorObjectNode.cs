/*
 * Represents one entry in a tree of remote objects shown in a property grid. A node either stands
 * for a control or container itself, with no ObjectInfo, or for a property value read through its
 * parent's handle. Type metadata is fetched lazily and cached in mTypePrototype. Struct fields
 * hold no state of their own and redirect ObjectInfo and TypePrototype to their parent struct
 * node. Writing Value sends SetProperty against the parent's handle, validates the reply, then
 * re-reads through RefreshValue; errors are logged, published and shown in a message box rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using Torrovio.Remoting.ExpressTranslators;
using RaltaRix.Utils.Extensions;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using RaltaRix.ComponentModel;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix;

// $<Imports>$

namespace RaltaRix.ExpressTranslators.Design
{
	public class TranslatorObjectNode
	{
		#region Private Constants

		private const string ERROR_CAPTION = "Error";
		private const string NULL_TEXT = "<Null>";
		private const string REF_TEXT = "<Ref>";

		#endregion

		#region Private Members

		/// <summary>
		/// Null for nodes that stand for a control or container itself; RemoteHandle then falls
		/// back to the URI object id.
		/// </summary>
		private ObjectInfo mObjectInfo;
		/// <summary>
		/// Cached type metadata, filled on first use by TypePrototype or by the Properties, Methods
		/// and Events getters.
		/// </summary>
		private CrossPlatform.Prototypes.TypePrototypeSlim mTypePrototype;
		private readonly bool mCanSetProperty;
		private readonly TranslatorObjectPropertyGrid mPropertyGrid;

		#endregion

		#region Public Properties

		public TranslatorObjectNode Parent { get; }
		public string Name { get; }
		public IExpressVirtualControlTarget Control { get; }
		public VirtualControlContainer ControlContainer { get; set; }
		public string TypeName { get; }

		/// <summary>
		/// Gets the remote handle.
		/// </summary>
		public ulong RemoteHandle
		{
			get
			{
				// Reads the field rather than the ObjectInfo property, so a struct field reports
				// its own stored info and not its parent's.
				if (mObjectInfo == null)
					return Control != null ? ((IExpressVirtualControl)Control).Uri.ObjectId : ControlContainer.Uri.ObjectId;

				return mObjectInfo.Handle;
			}
		}

		/// <summary>
		/// Gets or sets the object info.
		/// </summary>
		public ObjectInfo ObjectInfo
		{
			get
			{
				// If this is a struct field, redirect to the parent to return the full struct
				if (IsStructField)
				{
					// A struct field has no object of its own; the parent's info holds every field
					// value in StructValues, keyed by field name.
					return Parent?.ObjectInfo;
				}

				return mObjectInfo;
			}

			set { mObjectInfo = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance can be modified.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is modifiable; otherwise, <c>false</c>.
		/// </value>
		public bool CanModify
		{
			get
			{
				// Control nodes, whole structs and references return false before the
				// canSetProperty flag from the constructor is consulted, so only plain values and
				// struct fields can be edited.
				if (ObjectInfo == null)
					return false;

				if (IsStruct && !IsStructField)
					return false;

				if (ObjectInfo != null && ObjectInfo.IsReference)
					return false;

				return mCanSetProperty;
			}
		}

		public bool IsExpandable
		{
			get
			{
				// Cheap checks run first, so Properties, which may fetch metadata through
				// GetTypePrototype, is reached only for non-null references that are not struct
				// fields. Control and container nodes, which have no ObjectInfo, count as
				// expandable.
				if (ObjectInfo == null)
					return true;

				if (IsNull)
					return false;

				if (IsEnumerable)
					return true;

				if (!ObjectInfo.IsReference)
					return false;

				if (IsStructField)
					return false;

				return Properties.Count > 0;
			}
		}

		public CrossPlatform.Prototypes.TypePrototypeSlim TypePrototype
		{
			get
			{
				// If this is a struct field, return the value of the parent object
				if (IsStructField)
					return Parent.TypePrototype;

				// This path resolves the prototype through the property grid by TypeName, while
				// Properties, Methods and Events call GetTypePrototype; whichever runs first fills
				// the shared cache.
				if (mTypePrototype == null)
					mTypePrototype = mPropertyGrid.GetTypePrototype(TypeName);

				return mTypePrototype;
			}
		}

		public List<CrossPlatform.Prototypes.PropertyPrototypeSlim> Properties
		{
			get
			{
				if (mTypePrototype == null)
					mTypePrototype = GetTypePrototype();

				return mTypePrototype.Properties;
			}
		}

		public List<CrossPlatform.Prototypes.MethodPrototypeSlim> Methods
		{
			get
			{
				if (mTypePrototype == null)
					mTypePrototype = GetTypePrototype();

				return mTypePrototype.Methods;
			}
		}

		public List<CrossPlatform.Prototypes.EventPrototypeSlim> Events
		{
			get
			{
				if (mTypePrototype == null)
					mTypePrototype = GetTypePrototype();

				return mTypePrototype.Events;
			}
		}

		public bool IsNull
		{
			get { return ObjectInfo != null && ObjectInfo.IsNull; }
		}

		public bool IsReference
		{
			get { return ObjectInfo == null || ObjectInfo.IsReference; }
		}

		public bool IsEnumerable
		{
			get { return ObjectInfo != null && ObjectInfo.IsEnumerable; }
		}

		public bool IsStruct
		{
			get { return ObjectInfo != null && ObjectInfo.IsStruct; }
		}

		public bool IsStructField { get; }

		public object Value
		{
			get
			{
				if (ObjectInfo == null)
					return REF_TEXT;

				if (ObjectInfo.IsNull)
					return NULL_TEXT;

				if (ObjectInfo.IsReference)
					return REF_TEXT;

				// ObjectInfo is the parent's here, so this field's value is looked up by Name in
				// the struct's dictionary and converted to this node's TypeName.
				if (IsStructField)
					return ConvertValue(TypeName, ((Dictionary<string, object>)ObjectInfo.StructValues)[Name]);

				try
				{
					return ObjectInfoHelper.ConvertToActualObject(ObjectInfo, null);
				}
				catch (Exception ex)
				{
					ex = ex.GetRealException();

					Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, $"{nameof(TranslatorObjectNode)}.{nameof(Value)} - Error getting property value. Property: '{Name}'");

					Diagnostic.PublishException(ex);

					// A read failure is shown in place of the value, so the grid keeps rendering.
					return "<Error: " + ex.Message + ">";
				}
			}

			set
			{
				try
				{
					// If we are a struct, need to clone the parents object info and set everything all over again
					if (IsStructField)
					{
						// A struct field is written by resending its parent struct as a property
						// of the grandparent, so both Parent and Parent.Parent must exist. Only
						// the edited field is left in the cloned StructValues.
						if (Parent == null)
							throw new ApplicationException("StructField node must have a parent.");
						if (Parent.ObjectInfo == null)
							throw new ApplicationException("Struct node must have ObjectInfo");

						// Start off by cloning the parent object info
						ObjectInfo structObjInfo = ObjectInfoHelper.Clone(Parent.ObjectInfo);

						// Clear out the struct values and set the new value
						((Dictionary<string, object>)structObjInfo.StructValues).Clear();
						((Dictionary<string, object>)structObjInfo.StructValues)[Name] = value;

						// Call set
						ReturnInfo ri = ((IExpressVirtualControl)Control).SetProperty(Parent.Parent.RemoteHandle, Parent.Name, structObjInfo);

						ReturnInfo.Validate(ri);

						// The parent is refreshed rather than this node, because this node reads
						// its value from the parent's ObjectInfo.
						Parent.RefreshValue();
					}
					else
					{
						// A plain value is wrapped in a new ObjectInfo and set as property Name on
						// the parent's handle.
						ObjectInfo objInfo = ObjectInfoHelper.CreateObjectInfo(value);

						ReturnInfo ri = ((IExpressVirtualControl)Control).SetProperty(Parent.RemoteHandle, Name, objInfo);

						ReturnInfo.Validate(ri);

						RefreshValue();
					}
				}
				catch (Exception ex)
				{
					ex = ex.GetRealException();

					Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, $"{nameof(TranslatorObjectNode)}.{nameof(Value)} - Error setting property value. Property Name: '{Name}'");

					Diagnostic.PublishException(ex);

					string errMsg = "Error setting property. " + Environment.NewLine + Environment.NewLine + ex.Message;

					// Failures are reported to the user here instead of propagating to whoever set
					// the value.
					System.Windows.Forms.MessageBox.Show(errMsg, ERROR_CAPTION, System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Error);
				}
			}
		}

		#endregion

		#region Constructor(s)

		/// <summary>
		/// Builds a node backed by a control target. Control is set and ControlContainer stays
		/// null, so RemoteHandle and GetTypePrototype use the control. Name and parent are not
		/// checked; a root node has no parent.
		/// </summary>
		public TranslatorObjectNode(TranslatorObjectPropertyGrid propertyGrid, TranslatorObjectNode parent, string name, IExpressVirtualControlTarget control,
			string typeName, ObjectInfo objectInfo, bool canSetProperty = false, bool isStructField = false)
		{
			if (propertyGrid == null)
				throw new ArgumentNullException("propertyGrid");
			if (control == null)
				throw new ArgumentNullException("control");
			if (string.IsNullOrEmpty(typeName))
				throw new ArgumentNullException("typeName");

			mPropertyGrid = propertyGrid;
			mCanSetProperty = canSetProperty;

			mObjectInfo = objectInfo;
			Parent = parent;
			Name = name;
			Control = control;
			TypeName = typeName;
			IsStructField = isStructField;
		}

		/// <summary>
		/// Same as the control overload, but backed by a container. Control stays null here, so
		/// RemoteHandle and GetTypePrototype fall back to ControlContainer.
		/// </summary>
		public TranslatorObjectNode(TranslatorObjectPropertyGrid propertyGrid, TranslatorObjectNode parent, string name,
			VirtualControlContainer control,
			string typeName, ObjectInfo objectInfo, bool canSetProperty = false, bool isStructField = false)
		{
			if (propertyGrid == null)
				throw new ArgumentNullException("propertyGrid");
			if (control == null)
				throw new ArgumentNullException("control");
			if (string.IsNullOrEmpty(typeName))
				throw new ArgumentNullException("typeName");

			mPropertyGrid = propertyGrid;
			mCanSetProperty = canSetProperty;

			mObjectInfo = objectInfo;
			Parent = parent;
			Name = name;
			ControlContainer = control;
			TypeName = typeName;
			IsStructField = isStructField;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Asks the control for the members of TypeName, or the container when no control is set;
		/// the three true flags are passed through unchanged.
		/// </summary>
		private CrossPlatform.Prototypes.TypePrototypeSlim GetTypePrototype()
		{
			if (Control != null)
				return ((IExpressTarget)Control).GetMembers(TypeName, true, true, true);

			return ControlContainer.GetMembers(TypeName, true, true, true);
		}

		private object ConvertValue(string typeName, object value)
		{
			// When the name does not resolve to a loadable type, the raw value is returned
			// unconverted.
			Type type = Type.GetType(typeName);

			if (type == null) return value;

			if (value == null)
				type.GetDefaultValue();

			try
			{
				return ConvertHelper.ConvertTo(value, type, true);
			}
			catch (Exception ex)
			{
				Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, $"{nameof(TranslatorObjectNode)}.{nameof(ConvertValue)}() - Error converting value. TypeName: '{typeName}' Value: '{value}'");

				Diagnostic.PublishException(ex);
			}

			// Reached only after a logged conversion failure; the unconverted value is returned.
			return value;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// A root node has nothing to re-read. Otherwise property Name is fetched from the parent's
		/// handle and validated, and the reply replaces this node's ObjectInfo.
		/// </summary>
		public void RefreshValue()
		{
			if (Parent == null)
				return;

			ReturnInfo ri = ((IExpressVirtualControl)Control).GetProperty(Parent.RemoteHandle, Name);

			ReturnInfo.Validate(ri);

			ObjectInfo = ri.ObjectInfo;
		}

		#endregion
	}
}
