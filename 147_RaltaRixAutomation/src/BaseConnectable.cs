/*
 * Abstract base for connectable components. The constructor optionally adds the instance to a
 * container, creates its own components container, and starts with an empty connection info
 * collection in a protected field for subclasses to fill. Subclasses must supply the display and
 * instance names.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;

using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using RaltaRix.Security;

namespace RaltaRix.Automation
{
    [Designer("RaltaRix.Automation.ConnectableDesigner, RaltaRix.Automation.Design")]
	[ToolboxBitmap(typeof(BaseConnectable), "DefaultConnectable.ico")]
    [Serializable]
	public abstract class BaseConnectable : Component
	{
        #region [members]

        public abstract string DisplayName
        {
            get;
            set;
        }

        public abstract string InstanceName
        {
            get;
        }

        #endregion

        #region [ctor]

        public BaseConnectable() : this(null)
		{
		}

		/// <summary>
		/// The instance joins the container before InitializeComponent runs; a null container
		/// leaves it outside any container.
		/// </summary>
		public BaseConnectable(IContainer container)
		{
			if(container != null)
			{
				container.Add(this);
			}

			InitializeComponent();

			mConnectionInfos = new ConnectionInfoCollection(null);
		}

        #endregion		

        #region [component impl]

        protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// The collection reference is only cleared; components is the one member disposed
				// here.
				mConnectionInfos = null;

				if(components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

        #endregion        
		
        #region [component designer]

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

        #endregion

        #region [fields]

        protected ConnectionInfoCollection mConnectionInfos;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		protected System.ComponentModel.Container components = null;

        #endregion
    }
}
