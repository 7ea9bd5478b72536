using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;

using RaltaRix.Adapters;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.ActBar2
{
	/// <summary>
	/// Represents an ActiveBar2 toolbar control
	/// hosted in another process
	/// </summary>
	/// 
    [Designer("RaltaRix.Adapters.ActBar2.Design.ActBar2Designer,RaltaRix.Adapters.ActBar2.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class ActBar2Target : VirtualControlContainer, IToolBarTarget
    {
        #region - Class interface fields  -

		protected ITarget mParent = null;
		protected ObjectUri mObjectId = default(ObjectUri); 

		#endregion - Class interface fields  -

		private IVirtualToolBar mVirtualToolBar = null;
		private IVirtualListControl mVirtualListControl = null;

		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public void InitializeVirtual()
		{
			mObjectId = new ObjectUri (  mUri.ObjectId );
			mVirtualToolBar = RaltaRixIPCProxy.CreateProxy<IVirtualToolBar>( mUri,mContainerHelper.InvokeManager, true, false);
			if (mVirtualToolBar == null)
				throw new Exception("IVirtualToolBar interface not implemented by broker");

			mVirtualListControl = RaltaRixIPCProxy.CreateProxy<IVirtualListControl>( mUri,mContainerHelper.InvokeManager, true, false);

			if (mVirtualListControl == null)
				throw new Exception("mVirtualListControl interface not implemented by broker");
		}
			
		public void PerformClick( string buttonText )
		{
			mVirtualToolBar.PerformClick(ref mObjectId, buttonText);
		}

        public void ShowDropDownMenu(string buttonText)
		{
			mVirtualToolBar.ShowDropDownMenu(ref mObjectId, buttonText);
		}
		
		public IList Buttons
		{
			get
			{
				if (mVirtualListControl != null)
					return mVirtualListControl.GetItems(ref mObjectId);
				else
					return new string[0];
			}
		}

		// keep events in this container
		private readonly List<object> mSubscribedEvents = new List<object>(); 

		// a container of logical targets/components (data, commands, menus etc.)
		protected List<ITarget> mTargets = new List<ITarget>();

    }
}
