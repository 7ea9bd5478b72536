/*
 * A toolbar item control for drop-down items, whose selection, item list and count are all read
 * live from a bound ToolBarDropDownItemTarget. Each public member first calls
 * VerifyDropDownItemTarget, which runs the base VerifyTarget and casts the result. Nothing is
 * cached on the control, so every access queries the target again. SelectedItem and GetItemText
 * are built on the Items array rather than on calls of their own.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;
using RaltaRix.Collections;

namespace RaltaRix.Adapters.PowerBuilder
{
	/// <summary>
	/// An RaltaRix <see cref="Control"/> of type <see cref="ControlBase"/> that is associated with
	/// a Powerbuilder Drop Down Toolbar Item.  This is an RaltaRix Virtual Control.
	/// 
	/// </summary>
	public class ToolBarDropDownItemControl : ToolBarItemControl
	{
		/// <summary>
		/// static event object for SelectedIndexChanged event
		/// </summary>
		[EventName("SelectedIndexChanged")] 
		protected static readonly Object SelectedIndexChangedEvent = new Object();

		/// <summary>
		/// The index for this drop down toolbar item
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual int SelectedIndex
		{
			get
			{
				ToolBarDropDownItemTarget target = VerifyDropDownItemTarget();
				return target.SelectedIndex;
			}
			set
			{
				ToolBarDropDownItemTarget target = VerifyDropDownItemTarget();
				// Setting goes straight to the target; the control keeps no copy of the index.
				target.SelectedIndex = value;
			}
		}


		/// <summary>
		/// The array of items for this drop down toolbar item
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual string[] Items
		{
			get
			{
				ToolBarDropDownItemTarget target = VerifyDropDownItemTarget();
				// Fetches a fresh array on every read, so each Items access is a separate call to
				// the target.
				return target.GetItems(true);
			}
		}


		/// <summary>
		/// The text of the drop down toolbar item
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual string SelectedItem
		{
			get
			{
				ToolBarDropDownItemTarget target = VerifyDropDownItemTarget();
				// Makes two target queries, one for the item list and one for the index. For
				// example, items {'A','B','C'} with index 1 give 'B', while an index outside the
				// array throws IndexOutOfRangeException.
				return Items[SelectedIndex];
			}
		}


		/// <summary>
		/// The count of drop down items in the drop down toolbar item
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual int Count
		{
			get
			{
				ToolBarDropDownItemTarget target = VerifyDropDownItemTarget();
				return target.Count;
			}
		}


		/// <summary>
		/// Convenience method to return this instance's <see cref="ControlBase.Target"/> as a <see cref="ToolBarDropDownItemTarget"/>  If
		/// if is not a valid Target of this type, null is returned.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Family)]
		protected virtual ToolBarDropDownItemTarget DropDownTarget
		{
			// Unlike VerifyDropDownItemTarget, this does no verification and yields null when the
			// target is missing or of another type.
			get { return (this as ControlBase).Target as ToolBarDropDownItemTarget; }
		}


		
		/// <summary>
		/// Returns the text of the drop down item at the specified index
		/// </summary>
		/// <param name="index">index of the drop down toolbar item</param>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual string GetItemText(int index)
		{ 
			ToolBarDropDownItemTarget target = VerifyDropDownItemTarget();
			// Pulls the whole item list to read one entry. The index must lie within the returned
			// array, or IndexOutOfRangeException is thrown.
			return Items[index];
		}


		/// <summary>
		/// Returns this instance's <see cref="ControlBase.Target">Target</see> as 
		/// a <see cref="ToolBarDropDownItemTarget"/> after verifying that there 
		/// is a <see cref="ToolBarDropDownItemTarget"/> to bind and it has been initiated.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Family)]
		protected virtual ToolBarDropDownItemTarget VerifyDropDownItemTarget()
		{
			// The as cast returns null when the verified target is not a
			// ToolBarDropDownItemTarget.
			return this.VerifyTarget() as ToolBarDropDownItemTarget;
		}
	}

}
