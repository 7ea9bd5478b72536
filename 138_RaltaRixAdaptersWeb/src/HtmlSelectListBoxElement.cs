/*
 * Exposes a select element as a list box target that supports multiple selection. SelectedIndices
 * scans the options for the Selected flag, Value joins the texts of those options, and the
 * explicit IListBoxTarget setter rewrites every option's flag. Per-item actions fetch the option
 * by position from Options and act on that wrapper.
 */
#define USE_TRACE

using System;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Virtual;
using RaltaRix;
using RaltaRix.Utility;

namespace RaltaRix.Adapters.Web
{
	public class HtmlSelectListBoxElement : HtmlSelectElement, IListBoxTarget
	{
		#region Properties

		public bool MultiSelect
		{
			get
			{
				return Multiple;
			}
		}

		public int[ ] SelectedIndices
		{
			get
			{
				// Indices are collected in ascending order, because the options are scanned from
				// first to last.
				System.Collections.Generic.List<Int32> lSelectedIndices = new System.Collections.Generic.List<Int32>();
				
				HtmlElementCollection options =  Options;
				for(int i = 0 ; i < options.Count; i++)
				{
					HtmlOptionElement  option = (HtmlOptionElement) options[i];
					if (option.Selected)
					{
						lSelectedIndices.Add(i);
					}	
				}

				return lSelectedIndices.ToArray();
			}
		}
		#endregion


		#region Methods

		#region Public
		#region IComboTarget Implementation

		public void SetSelected(int index, bool value)
		{
			HtmlOptionElement option = (HtmlOptionElement) Options[index];
			option.Selected = value;
		}
		#endregion

		#region IClickableTarget Implementation

		public void PerformClick(int index)
		{
			HtmlOptionElement option = (HtmlOptionElement) Options[index];
			option.PerformClick();
		}

		public  void PerformDoubleClick(int index)
		{
			HtmlOptionElement option = (HtmlOptionElement) Options[index];
			option.PerformClick();
			option.PerformClick();
		}
		#endregion

		#region IActionableTarget Implementation
		public void EnsureVisible(int index)
		{
			HtmlOptionElement option = (HtmlOptionElement) Options[index];
			option.ScrollIntoView(false);
		}
		#endregion
		#endregion
		#endregion

		public override string Value
		{
			get
			{
				//
				// Join the text of all selected options, comma separated.
				//
				int[] selectedIndices = SelectedIndices ;
				if (selectedIndices.Length == 0)
					return string.Empty;

				string strVal = string.Empty;
				// Selected indices map into the item texts by position; for example, texts A, B, C
				// with 0 and 2 selected give "A,C".
				string[] items = GetItems(false);
				for(int i = 0 ; i < selectedIndices.Length; i++)
				{
					if(i >0)
					{
						strVal += ",";
					}
					strVal += items[selectedIndices[i]];

				}
				return strVal;
			}
		}

		#region IListBoxTarget Implementation

		int[] IListBoxTarget.SelectedIndices
		{
			get
			{
				return SelectedIndices;
			}
			set
			{
				HtmlElementCollection options = Options;
				for(int i = 0 ; i < options.Count; i++)
				{
					HtmlOptionElement option = (HtmlOptionElement) options[i];
					// Every option is written, so indices missing from value are deselected. A
					// null array clears all selections, and for example {1} over three options
					// leaves only option 1 selected.
					option.Selected = value != null && Array.IndexOf(value, i) >= 0;
				}
			}
		}
		#endregion
	}
}
