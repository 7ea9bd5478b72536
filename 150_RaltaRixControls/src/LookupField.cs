/*
 * Holds one lookup-table field and enforces its rules in the setters: a name unique among the
 * parent collection's fields, a new key clearing all others through the collection's
 * ClearKeyField, and AutoIncrement only on a key of type System.Int32. Checks that need the parent
 * are skipped while ParentCollection is null, and message boxes appear only when the parent
 * table's Site is in design mode.
 */
using System;
using System.ComponentModel;
using Torrovio.Exceptions;

namespace RaltaRix.Controls
{
	/// <summary>
	/// SmartObject field.
	/// </summary>
	public class LookupField 
	{	
		private string mDisplayName = "NewField";	
		private string mFieldName;
		private string mType;
		private bool mKey;
		private bool mAutoIncrement;
		private LookupFieldCollection mParentCollection;
		
		/// <summary>
		/// Name of Field.
		/// </summary>
		[Description("Name of Field.")]
		public string FieldName
		{
			get
			{
				return mFieldName;
			}
			set
			{
				if (value != mFieldName)
				{
					if (mParentCollection != null)
					{
						foreach (LookupField lfCheck in mParentCollection)
						{
							// Exact, case-sensitive match; this field never matches itself because
							// value differs from its current name. Example: renaming to "Id" while
							// a sibling is already "Id" throws.
							if(lfCheck.FieldName == value)
							{
								throw new BaseApplicationException("A field named " + value + " already exists.");
							}
						}
					}
					
					mFieldName = value;
					mDisplayName = value;
				}
			}
		}
				
		/// <summary>
		/// Data type of field.
		/// </summary>
		[Description("Data type of field.")]
		public string Type
		{
			get
			{
				return mType;
			}
			set
			{
				if (mType == value) return;
				
				//parent collection wont exist yet during DB conversion process using legacy core to load older CM assemblies (before Type is loaded in properites).
				//therefore use logic similiar to set auto increment below.
				if(ParentCollection != null)
				{
					ParentCollection.ValidateType(value);
				}

				// In design mode, a non-Int32 type given to an AutoIncrement field is refused with
				// a notice, and System.Int32 is kept.
				if (mParentCollection != null && mParentCollection.Table != null && mParentCollection.Table.Site != null && mParentCollection.Table.Site.DesignMode)
				{
					if(AutoIncrement && value != typeof(int).FullName)
					{
						System.Windows.Forms.MessageBox.Show("Auto increment key field must be type of System.Int32 - reverting back to this type.");
						mType = typeof(int).FullName;
						return;
					}
				}
				
				// Outside design mode the rule holds silently: setting "System.String" on an
				// AutoIncrement field stores "System.Int32".
				if(this.AutoIncrement == true)
				{
					mType = typeof(int).FullName;	
				}
				else
				{
					mType = value;	
				}
					
			}
		}

		/// <summary>
		/// Used as key for lookups.
		/// </summary>
		[Description("Used as key for lookups.")]
		public bool Key
		{
			get
			{
				return mKey;
			}
			set
			{
				if (mKey != value)
				{
					if (value)
					{
						if (mParentCollection != null)
						{
							// Runs while mKey is still false, so clearing every field in the list
							// leaves this one free to take the key afterwards.
							mParentCollection.ClearKeyField(this);
						}
					}
					else
					{
						// AutoIncrement needs a key, so dropping the key drops it too.
						mAutoIncrement = false;
					}
					
					mKey = value;
				}
			}
		}
		
		[Browsable(false)]
		public string Name
		{
			get
			{
				return mDisplayName;
			}
		}
		
		/// <summary>
		/// Used to toggle auto incrementing.
		/// </summary>
		[Description("Used to toggle auto incrementing.")]
		public bool AutoIncrement
		{
			get
			{
				return mAutoIncrement;
			}
			set
			{
				if (mAutoIncrement == value) return;
				
				if (!value)
				{
					mAutoIncrement = false;
					return;
				}
				else
				{
					if (mParentCollection == null || mParentCollection.Table == null || mParentCollection.Table.Site == null)
					{
							mAutoIncrement = true;
							mKey = true;
							mType = typeof(int).FullName;
					}
					else
					{
						if (mType == typeof(int).FullName)
						{
							// ClearKeyField clears Key and AutoIncrement on every listed field,
							// this one included, so it must run before mKey is set.
							mParentCollection.ClearKeyField(this);
							mKey = true;
							mType = typeof(int).FullName;
							mAutoIncrement = true;
						}
						else 
						{
							// A non-Int32 field switches only after the user confirms in design
							// mode; otherwise AutoIncrement stays false.
							if (mParentCollection.Table.Site.DesignMode)
							{
								System.Windows.Forms.DialogResult diaResults = System.Windows.Forms.MessageBox.Show("Setting this field to AutoIncrement will modify the type from " + mType + " to System.Int32.  Are you sure you want to do this?", "Type Change Confirmation", System.Windows.Forms.MessageBoxButtons.YesNo);
								if (diaResults == System.Windows.Forms.DialogResult.Yes)
								{
									mParentCollection.ClearKeyField(this);
									mAutoIncrement = true;
									mKey = true;
									mType = typeof(int).FullName;
								}
								else
								{
									mAutoIncrement = false;
								}
							}
						}
					}
				}
			}
		}
		
		[Browsable(false)]
		public LookupFieldCollection ParentCollection
		{
			get
			{
				return mParentCollection;
			}
			set
			{
				mParentCollection = value;
			}
		}
		
		
		/// <summary>
		/// Creates new copy of this instance.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			LookupField lfClone = new LookupField();
			// AutoIncrement is set while the clone has no parent, so it takes the no-site branch
			// and gets Key and Int32 at once. FieldName is also set before ParentCollection, so no
			// duplicate check runs against the source's siblings.
			lfClone.AutoIncrement = this.AutoIncrement;
			lfClone.FieldName = this.FieldName;
			lfClone.Key = this.Key;
			lfClone.ParentCollection = this.ParentCollection;
			lfClone.Type = this.Type;
			return lfClone;
		}	
	}
}
