/*
 * Describes a named table section inside a table schema whose Layout holds rows and further
 * sections, so schemas can nest to any depth. Repeatable and Optional say how often the section
 * may occur, and they default to repeatable and required. ToJavascript walks Layout recursively to
 * build a JSON-style object. Clone deep-copies the layout while keeping the Id and the attached
 * control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.TypeManagement;
using System.Runtime.CompilerServices;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Specifies a Section that exists inside a Table.  These sections can be
	/// optional and repeatable.
	/// </summary>
	public sealed class TableSchemaSection : INameableTableSchemaPart, ITableSchemaPart, ICloneable, ITableSchemaContainer
	{
		private Guid mId;
		private Guid mParentSchemaPartId;
		private List<ITableSchemaPart> mLayout;
		private string mName;
		private bool mRepeatable;
		private bool mOptional;

		/// <summary>
		/// NonSerialized makes field-based serialization skip the runtime TableSection control, so
		/// after such a round trip the field is null until it is set again.
		/// </summary>
		[NonSerialized()]
		private TableSection mControl;

		/// <summary>
		/// Constructor: Default Constructor.
		/// </summary>
		public TableSchemaSection()
		{
			// These values match the DefaultValue attributes on Optional and Repeatable, which
			// designers compare against to decide whether a property differs from its default.
			mId = Guid.NewGuid();
			mLayout = new List<ITableSchemaPart>();
			mOptional = false;
			mRepeatable = true;
		}

		/// <summary>
		/// Property: Id, used for JavaScript
		/// </summary>
		/// <exclude />
		[Browsable(false)]
		public Guid Id
		{
			[DebuggerStepThrough]
			get
			{
				return mId;
			}
			[DebuggerStepThrough]
			set
			{
				mId = value;
			}
		}

		/// <summary>
		/// Property: Id, used for JavaScript
		/// </summary>
		/// <exclude />
		[Browsable(false)]
		public Guid ParentSchemaPartId
		{
			[DebuggerStepThrough]
			get
			{
				return mParentSchemaPartId;
			}
			[DebuggerStepThrough]
			set
			{
				mParentSchemaPartId = value;
			}
		}

		/// <summary>
		/// The name of this table section.
		/// </summary>
		[DisplayName("(Name)")]
		[Description("Name of this table section.")]
		public string Name
		{
			[DebuggerStepThrough]
			get
			{
				return mName;
			}
			[DebuggerStepThrough]
			set
			{
				mName = value;
			}
		}


		/// <summary>
		/// The <c>TableSection</c> control that has been created for this <c>TableSchemaSection</c>.
		/// </summary>
		[Browsable(false)]
		public TableSection Control
		{
			[DebuggerStepThrough]
			get
			{
				return mControl;
			}
			[DebuggerStepThrough]
			set
			{
				mControl = value;
			}
		}

		/// <summary>
		/// A collection of ITableSchemaPart objects representing the layout of this
		/// TableSchemaSection.  This collection supports recursive definition.  Typically
		/// will contain TableSchemaRow and TableSchemaSection objects.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.MacroVisible)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<ITableSchemaPart> Layout
		{
			// The getter returns the live list, so callers edit the layout in place; the designer
			// serialises the list's contents because of DesignerSerializationVisibility.Content.
			get
			{
				return mLayout;
			}
		}

		/// <summary>
		/// True to make the table section repeatable and false to make it
		/// appear at most once.
		/// </summary>
		[Description("Specifies whether more than one instance of this table section may be in a table.")]
		[DefaultValue(true)]
		public bool Repeatable
		{
			[DebuggerStepThrough]
			get
			{
				return mRepeatable;
			}
			[DebuggerStepThrough]
			set
			{
				mRepeatable = value;
			}
		}

		/// <summary>
		/// True to make the table section optional and false to make it
		/// required.
		/// </summary>
		[Description("Specifies whether this table section can be missing from the table.")]
		[DefaultValue(false)]
		public bool Optional
		{
			[DebuggerStepThrough]
			get
			{
				return mOptional;
			}
			[DebuggerStepThrough]
			set
			{
				mOptional = value;
			}
		}

		/// <summary>
		/// Overriden <c>ToString</c> method.
		/// </summary>
		/// <returns>The object name.</returns>
		[DebuggerStepThrough]
		public override string ToString()
		{
			// A null Name prints as empty text, because string concatenation treats null as empty.
			return "TableSection Schema: " + mName + " : " + mId.ToString();
		}

		/// <summary>
		/// Creates a clone of this <c>TableSchemaSection</c> instance.
		/// </summary>
		/// <returns>The clone of this <c>TableSchemaSection</c></returns>
		public object Clone()
		{
			TableSchemaSection clone = new TableSchemaSection();
			// Id is copied over the constructor's fresh Guid, so the clone keeps this section's
			// identity.
			clone.mId = this.mId;
			clone.mParentSchemaPartId = this.mParentSchemaPartId;
			clone.mName = this.mName;
			clone.mRepeatable = this.mRepeatable;
			clone.mOptional = this.mOptional;
			// The control is shared rather than cloned, so both sections point at the same
			// TableSection instance.
			clone.mControl = this.mControl;
			foreach (ITableSchemaPart child in this.mLayout)
			{
				// Each layout child clones itself, so nested rows and sections are copied
				// recursively rather than shared.
				ITableSchemaPart childClone = (ITableSchemaPart)child.Clone();
				clone.mLayout.Add(childClone);
			}
			return clone;
		}

		/// <summary>
		/// Method: ToJavaScript, used for JavaScript
		/// </summary>
		/// <exclude />
		public string ToJavascript()
		{
			bool first= true;
			StringBuilder childString = new StringBuilder();
			// Each child renders itself, so nested sections produce nested objects, and the flag
			// places commas only between items.
			foreach (ITableSchemaPart child in this.Layout)
			{
				if (!first)
				{
					childString.Append(",");
				}
				childString.Append(child.ToJavascript());
				first= false;
			}
						
			// Boolean ToString gives True or False, which is lowered to a JSON literal, and Name
			// is not written; a new empty section gives
			// {"type":"section","id":"<guid>","optional":false,"repeatable":true,"layout":[]}.
			return string.Format(@"{{""type"":""section"",""id"":""{0}"",""optional"":{1},""repeatable"":{2},""layout"":[{3}]}}", this.Id, this.Optional.ToString().ToLower(), this.Repeatable.ToString().ToLower(), childString);
		}



	}


}
