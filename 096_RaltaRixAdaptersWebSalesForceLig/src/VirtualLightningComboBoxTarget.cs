/*
 * Exposes a Lightning combo box as an HTML select target by forwarding selection and length
 * queries, keyed by mObjectId, to a native IVirtualLightningComboBox picked up in Initialize.
 * GetOptions fetches each option as JSON, caches the parsed records in mActiveOptions and builds
 * option targets linked back to this combo box. Those targets later find their position through
 * getIndexForLightningOption against that cache.
 */
using System;
using System.Collections.Generic;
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
using Newtonsoft.Json;
namespace RaltaRix.Adapters.Web.SalesForceLightning.Targets
{
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlSelectElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[global::System.Drawing.ToolboxBitmapAttribute(typeof(Select), "DropDownList.bmp")]
	[ToolboxItem(false)]
	public class VirtualLightningComboBoxTarget : VirtualHtmlSelectElementTarget
	{
		IVirtualLightningComboBox mNativeLightningComboBoxElement;
		[Browsable(false)]
		public IVirtualLightningComboBox NativeLightningComboBoxElement
		{
			get
			{
				if (IsDisposed)
					throw new global::System.ObjectDisposedException(GetType().Name);
				return mNativeLightningComboBoxElement;
			}
		}
		/// <summary>
		/// Keeps the first IVirtualLightningComboBox in virtualControls and ignores any later one;
		/// if there is none, it throws before base initialization runs.
		/// </summary>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container) {
			foreach (var c in virtualControls)
				if (c is IVirtualLightningComboBox) {
					mNativeLightningComboBoxElement = (IVirtualLightningComboBox) c;
					break;
				}
			if (mNativeLightningComboBoxElement == null)
				throw new BaseApplicationException("IVirtualLightningComboBox not found in virtualControls list");
			base.Initialize(uri, virtualControls, container);
		}

		[Browsable(false)]
		public override int SelectedIndex
		{
			get
			{
				return NativeLightningComboBoxElement.GetSelectedIndex(ref mObjectId);
			}
			set
			{
				NativeLightningComboBoxElement.SetSelectedIndex(ref mObjectId, value);
			}
		}

		[Browsable(false)]
		public override IHtmlOptionElementTarget SelectedOption
		{
			get
			{
				VirtualLightningOptionTarget v = null;
				// Each SelectedIndex read is a native call; -1 yields null, as does an option that
				// is not a VirtualLightningOptionTarget.
				if (SelectedIndex > -1)
				{
					v = Options[SelectedIndex] as VirtualLightningOptionTarget;
				}
				return v;
			}
		}
		
		public override int Count
		{
			get
			{
				return NativeLightningComboBoxElement.GetLength(ref mObjectId);
			}
		}

		protected override VirtualHtmlCollection GetOptions()
		{
			VirtualLightningOptionTarget[] tempArray = new VirtualLightningOptionTarget[Count];
			// Clearing first leaves only this call's options in the cache.
			mActiveOptions.Clear();
			for (int i = 0; i < Count; i++) {
				string option = NativeLightningComboBoxElement.GetLightningOption(ref mObjectId, i);
				// A payload with index 3, value "x" and label "X" becomes a cached LightningOption
				// and an option target with Value "x" and Text "X".
				LightningOption obj = JsonConvert.DeserializeObject<LightningOption>(option);
				mActiveOptions.Add(obj);
				var lightningOptionTarget = new VirtualLightningOptionTarget();
				lightningOptionTarget.SetComboBox(this);
				lightningOptionTarget.Value = obj.value;
				lightningOptionTarget.Text = obj.label;
				tempArray[i] = lightningOptionTarget;
			}
			VirtualObject[] realOptions = tempArray;
			return new VirtualHtmlCollection(realOptions);
		}
		
		private List<LightningOption> mActiveOptions = new List<LightningOption>();
		
		/// <summary>
		/// Returns the stored index of the first cached option whose value and label both match, so
		/// duplicates resolve to the first; returns -1 when nothing matches or GetOptions has not
		/// run.
		/// </summary>
		public int getIndexForLightningOption(string value, string text)
		{
			foreach (LightningOption obj in mActiveOptions) {
				if (value == obj.value && text == obj.label)
				{
					return obj.index;
				}
			}
			return -1;
		}
	}
}
