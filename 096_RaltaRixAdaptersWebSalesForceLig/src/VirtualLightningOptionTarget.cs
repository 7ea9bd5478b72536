/*
 * Represents one Lightning combo box option as an HTML option target whose Text and Value are
 * plain copies filled in by the combo box's GetOptions. It holds no selection state of its own:
 * Selected and Index ask the owning combo box, so SetComboBox must be called before either is
 * read.
 */
using System;
using System.ComponentModel;
using Torrovio.Exceptions;
using Torrovio.Remoting;
using System.Drawing;
using System.Drawing.Design;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.SalesForceLightning.Targets;
using RaltaRix.Virtual.Web.SalesForceLightning.Interfaces;
using RaltaRix.Adapters.Web.WebBase.Controls;
namespace RaltaRix.Adapters.Web.SalesForceLightning.Targets
{
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlOptionElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[global::System.Drawing.ToolboxBitmapAttribute(typeof(RadioButton), "RadioButton.bmp")]
	class VirtualLightningOptionTarget : VirtualHtmlOptionElementTarget
	{
		IVirtualHtmlOptionElement mLightningOptionElement;
		VirtualLightningComboBoxTarget mLightningComboBox;
		[Browsable(false)]
		public IVirtualHtmlOptionElement NativeLightningOption
		{
			get
			{
				if (IsDisposed)
					throw new global::System.ObjectDisposedException(GetType().Name);
				return mLightningOptionElement;
			}
		}
		/// <summary>
		/// Index is found by matching Value and Text against the combo box cache, then compared
		/// with the live SelectedIndex.
		/// </summary>
		public override bool Selected
		{
			get
			{
				return mLightningComboBox.SelectedIndex == Index;
			}
			set
			{
				mLightningComboBox.SelectOptionByIndex(Index);
			}
		}
		public override string Text
		{
			get;
			set;
		}
		public override string Value
		{
			get;
			set;
		}
		public override int Index
		{
			get
			{
				return mLightningComboBox.getIndexForLightningOption(Value, Text);
			}
		}
		public void SetComboBox(VirtualLightningComboBoxTarget lightningComboBox)
		{
			mLightningComboBox = lightningComboBox;
		}
	}
	
	/// <summary>
	/// Shape of one deserialized option payload; index is the position given in the JSON, not the
	/// position in the cache list.
	/// </summary>
	internal class LightningOption
	{
		public int index;
		public string value;
		public string label;
	}
}
