/*
 * Presents a constructor host as a block. After base initialization it lays itself out, draws an
 * icon built from the constructed type's image with a marker overlay, and offers a context menu.
 * The menu always holds Find usages. While the debugger is active and the block has links, it also
 * holds Run to here, which asks the debugger service to run to this block within the current
 * automator.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.XPath;
using Northwoods.Go;

using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Design;
using IServiceProvider = System.IServiceProvider;
using System.Xml;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	public class ConstructorBlock :
        CustomConnectionBlock,

        IConstructorBlock,

        IObjectPosition,

        IContextMenuProvider
	{
        #region Overrides

        public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
        {
            base.Initialize(connectableHost, serviceProvider, initialCreate);
            // Layout is called only after base.Initialize has resolved ConnectableHost.
            Layout();
        }

        #endregion

        #region Image Overrides

        /// <summary>
        /// Requires the host to be a ConnectableConstructor and throws otherwise. When the
        /// constructed type provides no small image, it falls back to the small image of
        /// System.ComponentModel.Component. It then overlays the embedded NewComp bitmap on that
        /// image.
        /// </summary>
        protected override Image InitInstanceImage()
        {
            if (ConnectableHost == null)
                throw new NullReferenceException("ConnectableHost has not been set.");

            ConnectableConstructor constructor = ConnectableHost as ConnectableConstructor;

            if (constructor == null)
                throw new InvalidCastException("ConnectableHost must a ConnectableConstructor.");

            Bitmap componentImage = (Bitmap)ImageHelper.GetSmallImageFromAttribute(constructor.ConstructType);
                

            if (componentImage == null)
				componentImage = (Bitmap) ImageHelper.GetSmallImageFromAttribute(typeof(System.ComponentModel.Component));

			Bitmap constructorImage = (Bitmap) ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.ConnectionBlocks.NewComp.bmp");

            return ImageHelper.OverlayImage(componentImage, constructorImage);
        }

		#endregion

		#region Handlers
		private void RunToHere_Click(object sender, EventArgs e)
		{
            IAutomationDebuggerService debuggerService = ServiceProvider.GetService<IAutomationDebuggerService>(true);

            // Both ids are passed as strings: first the automator's id, then this block's
            // ConnectableUniqueId.
            debuggerService.RunToBlock(AutomationDocument.Automator.UniqueId.ToString(), ConnectableUniqueId.ToString());
		}

		private void FindUsages(Object sender, EventArgs e)
		{
            IAutomationUIBridge service = ServiceProvider.GetService(typeof(IAutomationUIBridge)) as IAutomationUIBridge;

            // When no IAutomationUIBridge is available, the click does nothing.
            if (service != null)
            {
                // Searches by InstanceUniqueId rather than by ConnectableUniqueId.
                service.FindUsages(InstanceUniqueId, false);
            }
		}

		#endregion

		#region IContextMenuProvider Members

		public GoContextMenuStrip GetMenu(AutomationDesignerControl view)
		{
            GoContextMenuStrip menu = new GoContextMenuStrip(view);

            if (view.IsDebuggerActive())
            {
                // Run to here needs at least one link on the block; a separator follows it to set
                // it apart from Find usages.
                if (Links.Count > 0)
                {
                    menu.Add(new System.Windows.Forms.ToolStripMenuItem("Run to here", null, RunToHere_Click) { Enabled = true });
                    menu.Add(new GoToolStripSeparator());
                }
            }

            menu.Add("&Find usages", FindUsages);

            return menu;
		}

        

		#endregion

        #region IStdCBlock Members

        public void OnShow()
        {
        }


		#endregion

        #region Properties

        public string ConstructorName
        {
            // Reads the label's current text, so it follows any renaming of the label.
            get { return Label.Text; }
        }

        #endregion

        #region IObjectPosition Members

        /// <summary>
        /// Forwards to the base geometry in the same way as the base class, re-implemented here for
        /// this type's IObjectPosition.
        /// </summary>
        float IObjectPosition.Left
        {
            get
            {
                return base.Left;
            }
            set
            {
                base.Left = value;
            }
        }

        float IObjectPosition.Top
        {
            get
            {
                return base.Top;
            }
            set
            {
                base.Top = value;
            }
        }

        float IObjectPosition.Right
        {
            get
            {
                return base.Right;
            }
            set
            {
                base.Right = value;
            }
        }

        float IObjectPosition.Bottom
        {
            get
            {
                return base.Bottom;
            }
            set
            {
                base.Bottom = value;
            }
        }

        float IObjectPosition.Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                base.Width = value;
            }
        }

        float IObjectPosition.Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                base.Height = value;
            }
        }

        #endregion
    }
}
