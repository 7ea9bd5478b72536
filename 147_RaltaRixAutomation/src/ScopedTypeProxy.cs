using System;
using System.ComponentModel;

using RaltaRix.Design;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Inherit from this class when you need a proxy to manage internal instances of other proxies.  
	/// </summary>
	[Scope(ConnectableScope.Global, false)]
	public class ScopedTypeProxy : TypeProxy
	{
		/// <summary>
		/// Stays null when a Type-based constructor is used, because those never call
		/// InitializeComponent.
		/// </summary>
		private IContainer components;

		/// <summary>
		/// Creates empty ScopedTypeProxy.
		/// </summary>
		public ScopedTypeProxy()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates empty ScopedTypeProxy by passing its container.
		/// </summary>
		public ScopedTypeProxy(IContainer container)
		{
			// The container assigns the site during Add. A null container throws here before any
			// initialisation.
			container.Add(this);
			InitializeComponent();
		}

		/// <summary>
		/// Creates new ScopedTypeProxy by passing its proxied type.
		/// </summary>
		public ScopedTypeProxy(Type proxiedType)
			: base(proxiedType)
		{ }

		/// <summary>
		/// Creates new ScopedTypeProxy by passing its proxied type.
		/// </summary>
		public ScopedTypeProxy(Type proxiedType, string aliasName)
			: base(proxiedType, aliasName)
		{ }

		/// <summary>
		/// Specifies the site; attempts to set a null site are ignored.
		/// </summary>
		public override ISite Site
		{
			get
			{
				return base.Site;
			}
			set
			{
				// Setting null, as a container does when removing a component, leaves the current
				// site in place.
				if (value == null)
					return;

				base.Site = value;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Null for proxies built from a Type.
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent()
		{
			components = new Container();
		}


	}
}
