/*
 * Loads a window's menu lazily on first read of its items, then keeps it current from window
 * messages. An update message newer than the last load marks the menu dirty and hooks the process
 * Idle event once. The next idle pass or init message calls Refresh, which reloads the menu and
 * detaches zombie menu-item controls that no longer match the window. The idle hook is removed
 * after each pass.
 */
using System;
using System.Diagnostics;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Automation;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Targets
{
	public class Menu : BaseMenu
	{
		private bool mIsInitialized;
		private bool mIsInitializing;
		private bool mIdleHandlerAdded;
		private bool mIsDirty;
		/// <summary>
		/// Time of the last load; messages received at or before it count as already reflected.
		/// </summary>
		private DateTime mLastInitialize;
		private IWindowsProcess mProcess;
		private IMatchingService mMatchingService;

		// create the menu
		public Menu(IWindow window) : this(window, true)
		{}

		public Menu(IWindow window, bool initPopupMenus) : base(window, initPopupMenus)
		{
			if(window == null)
				throw new ArgumentNullException("window");

			mProcess = window.Process as IWindowsProcess;
			
			mMatchingService = window.Site.GetService(typeof(IMatchingService)) as IMatchingService;
			if(mMatchingService == null)
				throw new RaltaRix.ServiceNotAvailableException(typeof(IMatchingService));
		}

		public override MenuItem[] Items
		{
			get
			{
				if(!mIsInitialized)
					mIsInitialized = this.Initialize();
				return base.Items;
			}
		}

		public override MenuItem[] AllItems
		{
			get
			{
				// Returns an empty array during a load, so reads made while Initialize runs don't
				// start another load.
				if(mIsInitializing)
					return new MenuItem[0];
				else if(!mIsInitialized)
					mIsInitialized = this.Initialize();

				return base.AllItems;
			}
		}

		//--------------------------------------------------------------------------------
		// Initialize
		//-----------
		protected bool Initialize()
		{
			try
			{
				mIsInitializing = true;

				IntPtr hMenu = User.GetMenu(this.Window.Handle);
				
				this.Initialize(hMenu, true);

				mLastInitialize = DateTime.Now;
				return true;
			}
			finally
			{
				// Cleared even when loading throws; mIsInitialized then stays false, so the next
				// read tries again.
				mIsInitializing = false;
			}
		}

		//--------------------------------------------------------------------------------
		// OnInitMessage
		//--------------

		public void OnInitMessage(IWindowsMessage wm)
		{
			// Acts only on a dirty menu and a message newer than the last load; the dirty flag is
			// cleared even if Refresh throws.
			if(mIsDirty && !mIsInitializing && wm.Received > mLastInitialize)
			{
				try
				{	Refresh(); 
				}
				finally
				{
					mIsDirty = false;
				}
			}
		}

		public void OnUpdateMessage(IWindowsMessage wm)
		{
			if(!mIsInitializing && wm.Received > mLastInitialize)
			{
				mIsDirty = true;
				this.AddIdleHandler();
			}
		}

		//--------------------------------------------------------------------------------
		// Refresh
		//--------
		public void Refresh()
		{
			this.Uninitialize(true);
			this.Initialize();

			// Controls that no longer match this window are detached only if they are zombie menu
			// items.
			if(this.Window != null && this.Window.Control != null)
				foreach(RaltaRix.Adapters.IControl menu in this.Window.Control.Controls)
					if(!mMatchingService.MatchControl(menu, this.Window, false))
						if(menu is RaltaRix.Adapters.Controls.MenuItem && ((RaltaRix.Adapters.Controls.MenuItem)menu).IsZombie == true)
							((RaltaRix.Adapters.Controls.MenuItem)menu).Detach();
		}

		//--------------------------------------------------------------------------------
		// Idle handler
		//-------------

		protected virtual void AddIdleHandler()
		{
			if(!mIdleHandlerAdded && mProcess != null)
			{
				mProcess.Idle += new EventHandler<IdleEventArgs>(this.OnMatch);
				mIdleHandlerAdded = true;
			}
		}

		protected virtual void RemoveIdleHandler()
		{
			if(mIdleHandlerAdded && mProcess != null)
			{
				mProcess.Idle -= new EventHandler<IdleEventArgs>(this.OnMatch);
				mIdleHandlerAdded = false;
			}
		}

		protected void OnMatch(Object sender, EventArgs e)
		{
			try
			{
				if(mIsDirty)
				{
					try
					{	Refresh(); 
					}
					catch(Exception ex)
					{
						// Once the process has exited, the exception is only published; otherwise
						// it is rethrown to whoever raised Idle.
						if(mProcess != null && mProcess.HasExited)
							Diagnostic.PublishException(ex);
						else
							throw;
					}
					finally
					{
						mIsDirty = false;
					}
				}
			}
			finally
			{
				// Always unhooks, so a later update message must add the handler again.
				this.RemoveIdleHandler();
			}
		}
	}
}
