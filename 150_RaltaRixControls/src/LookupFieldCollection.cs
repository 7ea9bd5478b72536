using System;
using System.Collections;
using Torrovio.Exceptions;
using RaltaRix;
using RaltaRix.TypeManagement;
using RaltaRix.Services;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Collection of LookupFields.
	/// </summary>
	public class LookupFieldCollection : CollectionBase
	{
		const string INVALID_TYPE = "Invalid value type.";
		
		private IServiceProvider mServiceProvider;
		private LookupTable mTable;	
		
		public LookupFieldCollection(LookupTable table)
		{
			mTable = table;
		}

		#region CM Object
		[MemberVisibility(MemberVisibilityLevel.Private)]
		public event EventHandler FieldsChanged;
		#endregion
		
		#region Member Overrides
		/// <summary>
		/// Gets the LookupField at the specified index.
		/// </summary>
		public LookupField this[int index]
		{
			get
			{
				return (LookupField)this.List[index];
			}
			set
			{
				this.List[index] = value;
			}
		}
		/// <summary>
		/// Returns a LookupField by its field name.
		/// </summary>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		public LookupField this[string fieldName]
		{
			get
			{
				// Returns the first exact-case match, or null when no field has this name.
				foreach (LookupField field in this.List)
				{
					if (field.FieldName == fieldName)
						return field;
				}
				return null;
			}
		}

		public LookupTable Table
		{
			get
			{
				return mTable;
			}
			set
			{
				mTable = value;
			}
		}
		
		/// <summary>
		/// Adds an item to the collection.  Returns the index at which the item was inserted.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int Add(LookupField value)
		{
			return this.List.Add(value);
		}
		/// <summary>
		/// Finds index of the specified item, or -1 if index cannot be found.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int IndexOf(LookupField value)
		{
			return List.IndexOf(value);
		}
		/// <summary>
		/// Inserts item into collection at the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public void Insert(int index, LookupField value)
		{
			this.List.Insert(index, value);
		}
		/// <summary>
		/// Removes item from collection.
		/// </summary>
		/// <param name="value"></param>
		public void Remove(LookupField value)
		{
			List.Remove(value);
		}
		/// <summary>
		/// Returns true if collection contains the item.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool Contains(LookupField value)
		{
			return List.Contains(value);
		}
		
		public bool Contains(string fieldName)
		{
			return (this[fieldName] != null);
		}
		
		// Sets initial values to any inserted value.
		protected override void OnInsert(int index, object value)
		{	
			// Exact type match: subclasses of LookupField are rejected.
			if (value.GetType() != typeof(LookupField))
			{
				throw new ArgumentException(INVALID_TYPE, "value");
			}
			
			LookupField lfInsert = (LookupField) value;
			// Parent is set before naming so the FieldName setter checks against the fields
			// already in the list; this field is not in the list yet.
			lfInsert.ParentCollection = this;
			
			// Only unnamed fields get defaults; a named field keeps its own type and key settings.
			if (string.IsNullOrEmpty(lfInsert.FieldName))
			{
				string newFieldPrefix = "NewField";
				string strFieldToTry;
				
				// Example: with NewField1 and newfield2 present, NewField1 and NewField2 fail the
				// case-insensitive check and NewField3 is used.
				int fieldIndex = 1;
				do
				{
					strFieldToTry  = newFieldPrefix + fieldIndex.ToString();
					fieldIndex++;
				}
				while(!IsFieldNameValid(strFieldToTry));
				
				
				lfInsert.FieldName = strFieldToTry;
				lfInsert.Type = typeof(string).FullName;
				//if no key field exists yet, make this field the key by default.
				if(!KeyFieldExists())
				{
				lfInsert.Key = true;
				}
			}
		}
		
		private bool KeyFieldExists()
		{
			foreach(LookupField Field in List)
			{
				if(Field.Key)
				{
					return true;	
				}
			}
			return false;
		}
		// Validates new values.
		protected override void OnSet(int index, object oldValue, object newValue)
		{			
			if (oldValue.GetType() != typeof(LookupField))
			{
				throw new ArgumentException(INVALID_TYPE, "oldValue");
			}
			
			if (newValue.GetType() != typeof(LookupField))
			{
				throw new ArgumentException(INVALID_TYPE, "newValue");
			}
		}
		// Validates new insert.
		protected override void OnValidate(object value)
		{
			if (value.GetType() != typeof(LookupField))
			{
				throw new ArgumentException(INVALID_TYPE, "value");
			}
		}
		#endregion
		
		private bool IsFieldNameValid(string fieldName)
		{
			foreach(LookupField field in List)
			{
				// Case-insensitive, unlike the FieldName setter's check.
				if (string.Compare(fieldName, field.FieldName, true) == 0)
					return false;
			}
			
			return true;
		}
		
		private void ClearItems()
		{
			List.Clear();
		}
		
		[MemberVisibility(MemberVisibilityLevel.Private)]
		public void ValidateType(string typeName)
		{
		}
		
		[MemberVisibility(MemberVisibilityLevel.Private)]
		public void ClearKeyField(LookupField keyField)
		{
			// The passed field is cleared as well; callers set its key flag after this returns.
			foreach(LookupField lfClearKey in List)
			{
				lfClearKey.Key = false;
				lfClearKey.AutoIncrement = false;
			}	
		}
		
		[MemberVisibility(MemberVisibilityLevel.Private)]
		public void SetServiceProvider(IServiceProvider serviceProvider)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}
			
			mServiceProvider = serviceProvider;
		}
		
		[MemberVisibility(MemberVisibilityLevel.Private)]
		public void OnChanged()
		{
			// Check that a key field exists
			if (!KeyFieldExists() && List.Count > 0)
			{
				INotificationService ns = mServiceProvider.GetService(typeof(INotificationService)) as INotificationService;
				if (ns == null)
				{
					throw new ServiceNotAvailableException(typeof(INotificationService));
				}
				ns.ShowMessage("No key field was defined.  The first field in the list will be used as the key.", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.DialogResult.OK);
			
				//set the first field in the lookup table to the Key field, by default.
				((LookupField)List[0]).Key = true;
			}

			// Fire FieldsChanged event
			if (FieldsChanged != null)
			{
				FieldsChanged(this, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// Creates new copy of this collection.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Field clones still point at this collection until Add reassigns their parent to the
			// new one.
			LookupFieldCollection lfcClone = new LookupFieldCollection(this.Table);
			foreach (LookupField OriginField in List)
			{
				lfcClone.Add((LookupField)OriginField.Clone());
			}
			
			return lfcClone;
		}	
		
		/// <summary>
		/// Creates a new copy of specified collection and assigns it as this instance values.
		/// </summary>
		/// <param name="originCollection"></param>
		public void ReplaceItems(object originCollection)
		{
			if (originCollection == null)
			{
				throw new ArgumentNullException("originCollection");
			}
			
			LookupFieldCollection source = originCollection as LookupFieldCollection;
			if (source == null)
			{
				throw new ArgumentException("Parameter is not of type LookupFieldCollection", "originCollection");
			}
			
			//Clear out current Lookup collection.
			this.ClearItems();
						
			// Adds the source's field objects themselves, not copies; OnInsert then points each
			// one's ParentCollection at this collection.
			foreach(LookupField OriginField in source.List)
			{
				this.Add(OriginField);	
			}
		}
	}
}
