/*
 * Extends the standard collection editor so that a CollectionItemTypeAttribute on the edited
 * property can supply the item type and the types offered for new items. Components created during
 * an edit that is then cancelled are destroyed. EditValue sets the type fields before the base
 * editor runs, and the base editor then reads them through CreateCollectionItemType and
 * CreateNewItemTypes. CreateInstance records every component it creates until EditValue returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using Torrovio.Core;

namespace Torrovio.Design.UI.Editors
{
	/// <summary>
	/// CollectionEditor used for RaltaRix UI editing.
	/// </summary>
	public class CustomCollectionEditor : CollectionEditor
	{
		private Type mItemType;
		private IEnumerable<Type> mItemNewTypes;

		private readonly List<IComponent> mCreatedComponents = new();

		public CustomCollectionEditor(Type type)
			: base(type)
		{
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		protected override object CreateInstance(Type itemType)
		{
			object instance = base.CreateInstance(itemType);
			if (typeof(IComponent).IsAssignableFrom(itemType))
			{
				mCreatedComponents.Add((IComponent)instance);
			}

			return instance;
		}

		protected override void CancelChanges()
		{
			base.CancelChanges();

			foreach (IComponent obj in mCreatedComponents)
			{
				// Only instances the base editor allows to be removed are destroyed; the rest stay
				// in the list until EditValue clears it.
				if (CanRemoveInstance(obj))
				{
					DestroyInstance(obj);
				}
			}
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider == null || context?.Instance == null)
			{
				return value;
			}

			var itemTypeAttribute = context.PropertyDescriptor?.Attributes[typeof(CollectionItemTypeAttribute)] as CollectionItemTypeAttribute;
			if (itemTypeAttribute != null)
			{
				mItemType = itemTypeAttribute.ItemType;
				mItemNewTypes = itemTypeAttribute.GetItemNewTypes();
			}

			var newValue = base.EditValue(context, provider, value);
			mCreatedComponents.Clear();
			return newValue;
		}

		protected override Type CreateCollectionItemType()
		{
			// Without the attribute, the base editor decides the item type.
			return mItemType ?? base.CreateCollectionItemType();
		}

		protected override Type[] CreateNewItemTypes()
		{
			if (mItemNewTypes == null)
			{
				// Without the attribute, the base editor supplies the list of new-item types.
				return base.CreateNewItemTypes();
			}
			return mItemNewTypes.ToArray();
		}
	}
}
