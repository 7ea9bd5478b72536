/*
 * Group metadata for an object explorer, keyed by members of the ObjectExplorerGroupName enum. An
 * enum member can carry one group attribute: a typed group matches types assignable to a given
 * type, and a manual group matches types marked with ObjectExplorerGroupMemberAttribute of the
 * same name. ObjectExplorerGroupingAttribute, placed on classes, finds that field attribute on
 * first use of its group properties or Evaluate and caches it. Group images load on demand and are
 * traced on failure, not thrown.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

using RaltaRix.Diagnostics;

namespace RaltaRix.Design
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class ObjectExplorerGroupingAttribute : Attribute
	{
		public ObjectExplorerGroupingAttribute(ObjectExplorerGroupName groupName)
		{
			mGroupName = groupName;
			// Order is the enum member's underlying value, so a member declared as 3 gives Order
			// 3.
			mOrder = (int)mGroupName;
		}

		public int Order
		{
			get
			{ return mOrder; }
		}

		public ObjectExplorerGroupName GroupName
		{
			get
			{ return mGroupName; }
		}

		public string GroupDisplayName
		{
			get
			{
				// After resolution at most one of the two group fields is set; with neither, the
				// display name is empty.
				if (mInitializeGroup) InitializeGroup();

				if (mManualGroup != null)
					return mManualGroup.GroupDisplayName;
				else if (mTypedGroup != null)
					return mTypedGroup.GroupDisplayName;
				else
					return string.Empty;
			}
		}

		public Type GroupType
		{
			get
			{
				if (mInitializeGroup) InitializeGroup();

				if (mTypedGroup != null)
					return mTypedGroup.Type;
				else
					return null;
			}
		}

		public Image GroupImage
		{
			get
			{
				if (mInitializeGroup) InitializeGroup();

				if (mManualGroup != null)
					return mManualGroup.GroupImage;
				else if (mTypedGroup != null)
					return mTypedGroup.GroupImage;
				else
					return null;
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Optional arg for derived class")]
		public virtual bool Evaluate(Type type, object obj)
		{
			// A null type never matches. For a manual group, only
			// ObjectExplorerGroupMemberAttribute entries on the type or its bases decide the
			// result, and the typed check below is skipped.
			if (type == null) return false;
			if (mInitializeGroup) InitializeGroup();

			if (mManualGroup != null)
			{
				object[] attributes = type.GetCustomAttributes(typeof(ObjectExplorerGroupMemberAttribute), true);
				if (attributes != null && attributes.Length > 0)
				{
					foreach (object attribute in attributes)
					{
						ObjectExplorerGroupMemberAttribute memberAttribute = attribute as ObjectExplorerGroupMemberAttribute;
						if (memberAttribute != null)
						{
							if (memberAttribute.GroupName.Equals(mGroupName))
								return true;
						}
					}
				}
				return false;
			}

			// Typed groups match the group type itself and any type deriving from or implementing
			// it.
			return mTypedGroup != null && mTypedGroup.Type != null && mTypedGroup.Type.IsAssignableFrom(type);
		}

		private void InitializeGroup()
		{
			// The flag is cleared before the lookup, so a lookup that finds nothing is not retried
			// for the life of this attribute.
			if (!mInitializeGroup) return;
			mInitializeGroup = false;
			ObjectExplorerBaseGroupAttribute groupAttribute = GetObjectExplorerGroupAttribute(mGroupName);
			if (groupAttribute != null)
			{
				// The typed kind is tested first; a group attribute of neither derived kind leaves
				// both fields null.
				ObjectExplorerTypedGroupAttribute typeGroup = groupAttribute as ObjectExplorerTypedGroupAttribute;
				if (typeGroup != null)
				{
					mTypedGroup = typeGroup;
					mManualGroup = null;
					return;
				}
				ObjectExplorerManualGroupAttribute manualGroup = groupAttribute as ObjectExplorerManualGroupAttribute;
				if (manualGroup != null)
				{
					mManualGroup = manualGroup;
					mTypedGroup = null;
				}
			}
		}

		private static ObjectExplorerBaseGroupAttribute GetObjectExplorerGroupAttribute(Enum value)
		{
			ObjectExplorerBaseGroupAttribute attribute = null;
			try
			{
				// The group attribute is read by reflection from the enum field named by the
				// value. A numeric value that matches no declared member gives a null FieldInfo,
				// and the resulting NullReferenceException is caught, so the method returns null.
				FieldInfo fi = value.GetType().GetField(value.ToString());
				ObjectExplorerBaseGroupAttribute[] attributes = (ObjectExplorerBaseGroupAttribute[])fi.GetCustomAttributes(typeof(ObjectExplorerBaseGroupAttribute), false);
				if (attributes.Length > 0) attribute = attributes[0];
			}
			catch (NullReferenceException) { }
			return attribute;
		}

		private readonly ObjectExplorerGroupName mGroupName;
		private readonly int mOrder;
		private ObjectExplorerManualGroupAttribute mManualGroup;
		private ObjectExplorerTypedGroupAttribute mTypedGroup;
		/// <summary>
		/// True until the first group lookup, which clears it in InitializeGroup.
		/// </summary>
		private bool mInitializeGroup = true;
	}

	/// <summary>
	/// Placed on group-name enum members; it holds the group's display name and an optional
	/// embedded image location.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	internal class ObjectExplorerBaseGroupAttribute : Attribute
	{
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public ObjectExplorerBaseGroupAttribute(string groupDisplayName)
		{
			mGroupDisplayName = groupDisplayName;
		}

		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public ObjectExplorerBaseGroupAttribute(string groupDisplayName, string imageAssemblyName, string imageResourceName) : this(groupDisplayName)
		{
			mImageAssemblyName = imageAssemblyName;
			mImageResourceName = imageResourceName;
		}

		public string GroupDisplayName
		{
			get
			{ return mGroupDisplayName; }
		}

		public string ImageAssemblyName
		{
			get
			{ return mImageAssemblyName; }
		}

		public string ImageResourceName
		{
			get
			{ return mImageResourceName; }
		}

		public Image GroupImage
		{
			get
			{
				// This getter tries ResolveImage once; if that leaves the image null, later reads
				// return null without another try, unless a derived class sets mGroupImage.
				if ((mGroupImage == null) && (mResolveGroupImage))
				{
					mResolveGroupImage = false;
					ResolveImage();
				}
				return mGroupImage;
			}
		}

		protected void ResolveImage()
		{
			// Both the assembly name and the resource name are needed; otherwise the image stays
			// null.
			if (!string.IsNullOrEmpty(mImageAssemblyName) && !string.IsNullOrEmpty(mImageResourceName))
			{
				try
				{
					mGroupImage = RaltaRix.ImageHelper.GetImageFromEmbeddedFile(mImageAssemblyName, mImageResourceName);
				}
				catch(Exception ex)
				{
					Diagnostic.TraceError(TraceCategory.OBJECT_EXPLORER, string.Format("Error obtaining group image assembly {0} resource name {1}", mImageAssemblyName, mImageResourceName));
					Diagnostic.PublishException(ex, null);
				}
			}
		}

		private readonly string mGroupDisplayName;
		protected Image mGroupImage;
		private bool mResolveGroupImage = true;
		protected readonly string mImageAssemblyName;
		protected readonly string mImageResourceName;
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	internal class ObjectExplorerManualGroupAttribute : ObjectExplorerBaseGroupAttribute
	{
		public ObjectExplorerManualGroupAttribute(string groupDisplayName, string imageAssemblyName, string imageResourceName) : base(groupDisplayName, imageAssemblyName, imageResourceName) { }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	internal class ObjectExplorerTypedGroupAttribute : ObjectExplorerBaseGroupAttribute
	{
		/// <summary>
		/// A Type passed in directly is resolved in the constructor, which loads its image right
		/// away.
		/// </summary>
		public ObjectExplorerTypedGroupAttribute(string groupDisplayName, Type type) : base(groupDisplayName)
		{
			mType = type;
			ResolveType();
		}

		/// <summary>
		/// A type name is resolved only when Type or TypeName is first read.
		/// </summary>
		public ObjectExplorerTypedGroupAttribute(string groupDisplayName, string typeName) : base(groupDisplayName)
		{
			mTypeName = typeName;
		}

		public string TypeName
		{
			get
			{
				if (string.IsNullOrEmpty(mTypeName)) ResolveType();
				return mTypeName;
			}
		}

		public Type Type
		{
			get
			{
				// An unresolvable name leaves mType null, so every read repeats the lookup.
				if (mType == null) ResolveType();
				return mType;
			}
		}

		private void ResolveType()
		{
			if (!string.IsNullOrEmpty(mTypeName))
			{
				mType = Type.GetType(mTypeName, false, false);
				// The assembly named may now be merged into another one: look the full name up there.
				int comma = mTypeName.IndexOf(',');
				// If GetType fails, the text before the first comma is trimmed and tried in each
				// loaded assembly in turn. For example, "Ns.Foo, OldAsm" searches for "Ns.Foo". A
				// name with no comma, or one starting with a comma, skips this step.
				for (int i = 0; mType == null && comma > 0 && i < AppDomain.CurrentDomain.GetAssemblies().Length; i++)
					mType = AppDomain.CurrentDomain.GetAssemblies()[i].GetType(mTypeName.Substring(0, comma).Trim(), false);
			}
			if (mType != null)
			{
				try
				{
					// Typed groups get their image from the resolved type here, not from
					// ResolveImage; on failure the error is traced and the image is left
					// unchanged.
					mGroupImage = RaltaRix.ImageHelper.GetSmallImageFromAttribute(mType);
				}
				catch(Exception ex)
				{
					Diagnostic.TraceError(TraceCategory.OBJECT_EXPLORER, string.Format("Error obtaining group image type {0}", mType));
					Diagnostic.PublishException(ex, null);
				}
			}
		}

		private readonly string mTypeName;
		private Type mType;
	}
}
