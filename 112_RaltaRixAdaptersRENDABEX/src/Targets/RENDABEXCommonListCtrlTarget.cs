using System;
using System.ComponentModel;
using System.Collections.Generic;
using RaltaRix;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.RENDABEX.Targets
{
	/// <summary>
	/// Used to wrap a RENDABEX list control.
	/// </summary>
	[Designer("RaltaRix.Adapters.RENDABEX.Design.RENDABEXCommonListCtrlDesigner,RaltaRix.Adapters.RENDABEX.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class RENDABEXCommonListCtrlTarget : VirtualControlContainer, IListBoxTarget
	{
		protected RaltaRix.Virtual.Interfaces.ObjectUri mObjectId;
		private IVirtualListBox mVirtualListBox;

		[MemberVisibility(MemberVisibilityLevel.Infrastructure)]
		public void InitializeVirtual()
		{
			mObjectId = new RaltaRix.Virtual.Interfaces.ObjectUri(mUri.ObjectId);

			mVirtualListBox = RaltaRixIPCProxy.CreateProxy<IVirtualListBox>(mUri, mContainerHelper.InvokeManager, true, false);
			if (mVirtualListBox == null)
				throw new Exception("Virtual ListBox interface not implemented by broker");
		}

		#region IListBoxTarget Members

		/// <summary>
		/// Gets the name of the control that is assigned in its application.
		/// </summary>
		[Description("Gets the name of the control that is assigned in its application.")]
		[DisplayName("(Name)")]
		[ReadOnly(true)]
		public override string Name
		{
			get
			{
				return NativeControlName;
			}
		}

		/// <summary>
		/// Gets the name of the control that is assigned in its application. 
		/// </summary>
		[Description("Gets the name of the control that is assigned in its application.")]
		[DisplayName("(NativeControlName)")]
		[ReadOnly(true)]
		public string NativeControlName
		{
			get
			{
				string name =
					((IVirtualControl)mVirtualListBox).GetName(ref mObjectId);
				return name;
			}
		}

		public override string NativeTypeName
		{
			get
			{
				return VirtualClassName;
			}
		}

		/// <summary>
		/// Gets the virtual class name of the control.
		/// </summary>
		[Description("Gets the virtual class name of the control.")]
		[ReadOnly(true)]
		public string VirtualClassName
		{
			get
			{
				string className =
					((IVirtualControl)mVirtualListBox).GetVirtualClassName(ref mObjectId);
				return className;
			}
		}

		public int Count
		{
			get { return mVirtualListBox.GetCount(ref mObjectId); }
		}

		public bool MultiSelect
		{
			get { return mVirtualListBox.GetMultiSelect(ref mObjectId); }
		}

		public int[] SelectedIndices
		{
			get { return mVirtualListBox.GetSelectedIndices(ref mObjectId); }
			set
			{
				foreach (int index in mVirtualListBox.GetSelectedIndices(ref mObjectId))
				{
					if (Array.IndexOf(value, index) < 0)
						mVirtualListBox.SetSelected(ref mObjectId, index, false);
				}
				foreach (int index in value)
				{
					mVirtualListBox.SetSelected(ref mObjectId, index, true);
				}
			}
		}

		public void EnsureVisible(int index)
		{
			mVirtualListBox.EnsureVisible(ref mObjectId, index);
		}

		public void PerformClick(int index)
		{
			mVirtualListBox.PerformClick(ref mObjectId, index);
		}

		public void PerformDoubleClick(int index)
		{
			mVirtualListBox.PerformDoubleClick(ref mObjectId, index);
		}

		public void SetSelected(int index, bool value)
		{
			mVirtualListBox.SetSelected(ref mObjectId, index, value);
		}

		public int SelectedIndex
		{
			get { return ((IVirtualListControl)mVirtualListBox).GetSelectedIndex(ref mObjectId); }
			set { ((IVirtualListControl)mVirtualListBox).SetSelectedIndex(ref mObjectId, value); }
		}

		/// <summary>
		/// Occurs when the SelectedIndex property is changed.
		/// </summary>
		[Description("Occurs when the SelectedIndex property is changed.")]
		public event EventHandler SelectedIndexChanged
		{
			add
			{
				AddEventHandler(SelectedIndexChangedEvent, value);
				if (!SubscribedEvents.Contains(SelectedIndexChangedEvent))
				{
					((IVirtualListControl)mVirtualListBox).SelectedIndexChanged += new VirtualEventDelegate(SelectedIndexChangedEventHandler);
					SubscribedEvents.Add(SelectedIndexChangedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(SelectedIndexChangedEvent, value);
				if (!IsEventHandlerRegister(SelectedIndexChangedEvent) && SubscribedEvents.Contains(SelectedIndexChangedEvent))
				{
					((IVirtualListControl)mVirtualListBox).SelectedIndexChanged -= new VirtualEventDelegate(SelectedIndexChangedEventHandler);
					SubscribedEvents.Remove(SelectedIndexChangedEvent);
				}
			}
		}

		public event EventHandler Updated
		{
			add
			{
				Events.AddHandler(UpdatedEvent, value);
			}
			remove
			{
				Events.RemoveHandler(UpdatedEvent, value);
			}
		}

		protected static readonly object SelectedIndexChangedEvent = new object();

        protected static readonly object UpdatedEvent = new object();

        public string[] GetItems(bool gdi)
        {
            return ((IVirtualListControl)mVirtualListBox).GetItems(ref mObjectId);
        }

		private bool SelectedIndexChangedEventHandler()
		{
			FireEvent(SelectedIndexChangedEvent, EventArgs.Empty);
			return false;
		}
		#endregion


		private readonly List<object> mSubscribedEvents = new List<object>();
		protected List<ITarget> mTargets = new List<ITarget>();

		protected List<object> SubscribedEvents
		{
			get { return mSubscribedEvents; }
		}

		[System.Diagnostics.Conditional("DEBUG")]
		protected void LogEvent(string eventName, object[] details)
		{
			string virtualControlID = string.Empty;
			if (Control != null)
			{
				virtualControlID = ((IComponent)Control).Site.Name;
			}
			string detailsString = string.Empty;
			if (details != null && details.Length > 0)
			{
				detailsString = " (";
				for (int index = 0; index < details.Length; index++)
				{
					if (index > 0)
					{
						detailsString += ",";
					}
					detailsString += " " + details[index]?.ToString();
				}
				detailsString += " )";
			}
		}
	}
}
