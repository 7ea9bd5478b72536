using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Reflection
{
	/// <summary>
	/// Stands for a component of a design component that is read without creating the component
	/// itself (see TypeInfoCreator): the type it was declared with, its name and ids, the values of
	/// its extended metadata properties, its content lists and its dynamic members.
	/// </summary>
	[DesignerCategory("Code"), ToolboxItem(false), DesignTimeVisible(false)]
	public class ComponentTypeInfo : Component, IDynamicMemberProvider
	{
		/// <summary>
		/// A list property of the component, kept under its name (see <see cref="AddContentListProperty"/>).
		/// A component type info added to it becomes a child of the list's owner.
		/// </summary>
		public class ContentList : ArrayList
		{
			public ContentList(ComponentTypeInfo owner, string name)
			{
				Owner = owner;
				Name = name;
			}

			public ComponentTypeInfo Owner { get; }

			public string Name { get; }

			public override int Add(object value)
			{
				ComponentTypeInfo child = value as ComponentTypeInfo;
				if (child != null)
					child.mParent = Owner;

				return base.Add(value);
			}
		}

		protected String mName;

		private readonly Type mType;
		private readonly IServiceProvider mServiceProvider;
		private readonly Dictionary<string, object> mExtendedMetadata = new Dictionary<string, object>();
		private readonly Dictionary<string, ContentList> mContentLists = new Dictionary<string, ContentList>();
		private DynamicMemberCollection mDynamicMembers;
		private ComponentTypeInfo mParent;

		public ComponentTypeInfo(Type type, String name, IServiceProvider serviceProvider)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			mType = type;
			mName = name;
			mServiceProvider = serviceProvider;
			Scope = ConnectableScope.Global;
		}

		/// <summary>
		/// The type the component was declared with.
		/// </summary>
		[Browsable(false)]
		public Type Type => mType;

		/// <summary>
		/// The class of the component itself (for a type proxy, the proxy class).
		/// </summary>
		[Browsable(false)]
		public Type FundamentalType => mType;

		[ExtendedProperty(true)]
		public virtual String Name
		{
			get => mName;
			set => mName = value;
		}

		/// <summary>
		/// The full name of the component: "DesignComponent.Component", using the alias where one is used.
		/// </summary>
		[ExtendedProperty(true)]
		public virtual String FullName
		{
			get
			{
				string name = UseAlias ? AliasName : Name;
				IDesignComponent designComponent = DesignComponentParent;
				if (designComponent == null || object.ReferenceEquals(designComponent, this))
					return name;

				return designComponent.FullName + "." + name;
			}
		}

		[ExtendedProperty(true)]
		public ComponentIdentity Id { get; set; }

		/// <summary>
		/// The id of the component within the design component that holds it: "DesignComponentId\Id".
		/// </summary>
		[ExtendedProperty(true)]
		public virtual ComponentIdentity UniqueId
		{
			get
			{
				IDesignComponent designComponent = DesignComponentParent;
				if (designComponent == null || object.ReferenceEquals(designComponent, this))
					return Id;

				return new ComponentIdentity(designComponent.UniqueId + ComponentIdentity.Separator.ToString() + Id);
			}
		}

		[ExtendedProperty(true)]
		public ConnectableScope Scope { get; set; }

		public bool UseAlias { get; set; }

		public String AliasName { get; set; }

		/// <summary>
		/// The design component the component was read from.
		/// </summary>
		[Browsable(false)]
		public IDesignComponent DesignComponentParent { get; set; }

		/// <summary>
		/// The component type info whose content list holds this one; for a component at the top of its
		/// design component, the design component's own type info.
		/// </summary>
		[Browsable(false)]
		public ComponentTypeInfo Parent => mParent ?? DesignComponentParent as ComponentTypeInfo;

		/// <summary>
		/// The component type infos held in the content lists of this one.
		/// </summary>
		[Browsable(false)]
		public IEnumerable<ComponentTypeInfo> Children
		{
			get
			{
				foreach (ContentList list in mContentLists.Values)
				{
					foreach (object item in list)
					{
						ComponentTypeInfo child = item as ComponentTypeInfo;
						if (child != null)
							yield return child;
					}
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(false)]
		public DynamicMemberCollection DynamicMembers
		{
			get
			{
				if (mDynamicMembers == null)
					mDynamicMembers = new DynamicMemberCollection(this);

				return mDynamicMembers;
			}
		}

		/// <summary>
		/// Keeps the value read for a property marked with <see cref="ExtendedMetadataAttribute"/>.
		/// A later value of the same property replaces the earlier one.
		/// </summary>
		public void AddExtendedMetadataProperty(string propertyName, object value)
		{
			if (propertyName == null)
			{
				throw new ArgumentNullException("propertyName");
			}

			mExtendedMetadata[propertyName] = value;
		}

		public bool HasExtendedMetadata(string propertyName)
		{
			return propertyName != null && mExtendedMetadata.ContainsKey(propertyName);
		}

		/// <summary>
		/// The value kept for an extended metadata property; null when none was read.
		/// </summary>
		public object GetExtendedMetaData(string propertyName)
		{
			object value;
			if (propertyName == null || !mExtendedMetadata.TryGetValue(propertyName, out value))
				return null;

			return value;
		}

		/// <summary>
		/// The items of a component that is a list itself.
		/// </summary>
		[Browsable(false)]
		public ContentList List => AddContentListProperty(string.Empty);

		/// <summary>
		/// Gives the list kept for the content list property <paramref name="propertyName"/>, creating it
		/// the first time.
		/// </summary>
		public ContentList AddContentListProperty(string propertyName)
		{
			if (propertyName == null)
			{
				throw new ArgumentNullException("propertyName");
			}

			ContentList list;
			if (!mContentLists.TryGetValue(propertyName, out list))
			{
				list = new ContentList(this, propertyName);
				mContentLists.Add(propertyName, list);
			}

			return list;
		}

		protected override object GetService(Type service)
		{
			object result = base.GetService(service);
			if (result == null && mServiceProvider != null)
				result = mServiceProvider.GetService(service);

			return result;
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", Name, mType.FullName);
		}
	}
}
