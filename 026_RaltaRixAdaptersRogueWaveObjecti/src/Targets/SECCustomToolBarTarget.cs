using System;
using System.Collections;
using System.ComponentModel;

using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.RogueWave.ObjectiveGrid.Targets
{
	/// <summary>
	/// A SECCustomToolBar (SECCustomToolBar_CONTROL) driven through the IVirtualToolBar the Objective Grid translator gives.
	/// </summary>
	[Designer("RaltaRix.Adapters.RogueWave.ObjectiveGrid.Design.SECCustomToolBarDesigner,RaltaRix.Adapters.RogueWave.ObjectiveGrid.Design", 
		"RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class SECCustomToolBarTarget : VirtualControlContainer, IToolBarTarget
	{
		protected ObjectUri mObjectId;
		private IVirtualToolBar mVirtualToolBar;

		/// <summary>
		/// Special Initialization for the Target to accommodate the virtual flow.
		/// </summary>
		[RaltaRix.TypeManagement.MemberVisibilityAttribute(RaltaRix.TypeManagement.MemberVisibilityLevel.Global)]
		public void InitializeVirtual()
		{
			mObjectId = new ObjectUri(mUri.ObjectId);
			mVirtualToolBar = RaltaRixIPCProxy.CreateProxy<IVirtualToolBar>(mUri, mContainerHelper.InvokeManager, true, false);
			if (mVirtualToolBar == null) 
				throw new Exception("IVirtualToolBar interface not implemented by broker");
		}

		/// <summary>
		/// The translator's IVirtualToolBar gives no list of the buttons: they are named by their text.
		/// </summary>
		public IList Buttons
		{
			get { throw new NotSupportedException(); }
		}

		public void PerformClick(string buttonText)
		{
			mVirtualToolBar.PerformClick(ref mObjectId, buttonText);
		}

		public void ShowDropDownMenu(string buttonText)
		{
			mVirtualToolBar.ShowDropDownMenu(ref mObjectId, buttonText);
		}
	}
}
