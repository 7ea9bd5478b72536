using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms.Design;

using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Design
{
    /// <summary>
    /// Base class for root component designers.
    /// </summary>
    public abstract class RootComponentDesigner : ComponentDesigner, IRootDesigner, IToolboxUser, IDesignerUndo
    {
        #region IRootDesigner...
        /// <summary>
        /// Only the default technology is supported. View creation failures are traced and
        /// published, then rethrown to the host.
        /// </summary>
        object IRootDesigner.GetView(ViewTechnology technology)
        {
            if (technology != ViewTechnology.Default)
                throw new ArgumentException("Not a supported view technology", "technology");
            try
            {
                return GetView();
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.DESIGNER, "Error creating designer view.");
                Diagnostic.PublishException(ex, null);              
                throw;
            }
        }
        
        ViewTechnology[] IRootDesigner.SupportedTechnologies
        {
            get
            {
                // A new array is returned on each call, so a caller cannot alter the supported
                // list.
                return new ViewTechnology[] { ViewTechnology.Default };
            }
        }

        /// <summary>
        /// This must be overridden to return the UI...
        /// </summary>
        /// <returns></returns>
        protected abstract object GetView();

        bool IToolboxUser.GetToolSupported(ToolboxItem tool)
        {
            if (tool is null) return false;
            // Results are cached by hash code, so GetToolSupported runs once per distinct hash,
            // and tools with equal hash codes share one answer. An override must therefore give a
            // stable result for a given tool.
            int key = tool.GetHashCode();
            if (mSupportedToolboxItems.ContainsKey(key)) return mSupportedToolboxItems[key];
            bool result = GetToolSupported(tool);
            mSupportedToolboxItems[key] = result;
            return result;
        }

        void IToolboxUser.ToolPicked(ToolboxItem tool)
        {
            ToolPicked(tool);
        }

        /// <summary>
        /// Determines whether the toolbox item is supported by the designer.
        /// </summary>
        /// <param name="tool">
        /// Instance of the ToolboxItem.
        /// </param>
        /// <returns></returns>
        protected virtual bool GetToolSupported(ToolboxItem tool)
        {
            return true;
        }

        /// <summary>
        /// Invoked when a toolbox item has been picked.
        /// </summary>
        /// <param name="tool">
        /// Instance of the ToolboxItem.
        /// </param>
        protected virtual void ToolPicked(ToolboxItem tool)
        {
        }
        #endregion

        #region Properties...
        /// <summary>
        /// The designer host.
        /// </summary>
        public IDesignerHost DesignerHost
        {
            get
            { return mDesignerHost; }
        }

        /// <summary>
        /// The designer shell.
        /// </summary>
        public IDesignerShell DesignerShell
        {
            get
            { return mDesignerShell; }
        }

        /// <summary>
        /// The type resolution service.
        /// </summary>
        public ITypeResolutionService TypeResolutionService
        {
            get
            { return mTypeResolutionService; }
        }
        #endregion

        /// <summary>
        /// Allows designers to perform additional initialization after the designer host has loaded.
        /// </summary>
        protected virtual void LoadComplete()
        {
            return;
        }

        #region Event publishing...
        /// <summary>
        /// Called after the UndoEngine has undone a change.
        /// </summary>
        public event EventHandler Undone;

        /// <summary>
        /// Called before the UndoEngine undoes a change.
        /// </summary>
        public event EventHandler Undoing;
        #endregion

        #region IDesignerUndo...

        /// <summary>
        /// True if the designer supports undo, false if not.
        /// </summary>
        /// <returns>
        /// True if he designer supports undo, false if not.
        /// </returns>
        public virtual bool SupportsUndo()
        {
            return true;
        }

        /// <summary>
        /// Enables the undo engine.
        /// </summary>
        public virtual void EnableUndo()
        {
            // Enable and Restore each unwind one DisableUndo level, and only the call that brings
            // the count to zero touches the engine. For example, after two disables the first
            // Enable leaves a count of 1 and returns, and the second switches undo on.
            if (mUndoCount > 0) mUndoCount--;

            if (mUndoCount > 0) return;

            if (mUndoEngine != null)
            {
                mUndoStatus = mUndoEngine.Enabled;
                mUndoEngine.Enabled = true;
            }
            else
                mUndoStatus = true;
        }

        /// <summary>
        /// Disables the undo engine.
        /// </summary>
        public virtual void DisableUndo()
        {
            // Only a call with no disable pending and an engine present switches the engine off.
            // Every call raises the count that EnableUndo and RestoreUndo unwind.
            if (mUndoCount == 0 && mUndoEngine != null)
            {
                mUndoStatus = mUndoEngine.Enabled;
                mUndoEngine.Enabled = false;
            }
            else if (mUndoCount == 0)
                mUndoStatus = false;

            mUndoCount++;
        }

        /// <summary>
        /// Restores the undo engine.
        /// </summary>
        public virtual void RestoreUndo()
        {
            // Unwinds like EnableUndo, but at zero it puts back the stored state instead of
            // forcing undo on. Without an engine, only the count changes.
            if (mUndoCount > 0) mUndoCount--;

            if (mUndoCount > 0) return;

            if (mUndoEngine != null)
                mUndoEngine.Enabled = mUndoStatus;

            return;
        }
        #endregion

        #region public methods...
        /// <summary>
        /// Initializes the designer with the specified component.
        /// </summary>
        /// <param name="component">The <see cref="IComponent"/> to associate the designer with.</param>
        public override void Initialize(IComponent component)
        {
            #region Parameter Validation
            if (component == null) throw new ArgumentNullException("component");
            #endregion
            base.Initialize(component);
      
            mDesignerHost = component.Site.GetService<IDesignerHost>(true);
            // Registers this designer with the host as the IDesignerUndo service.
            mDesignerHost.AddService<IDesignerUndo>(this, false);

            mDesignerHost.LoadComplete += OnLoadComplete;
            // The undo engine is not fetched here; it is looked up on activation.
            mDesignerHost.Activated += OnActivated;

            mDesignerShell = component.Site.GetService<IDesignerShell>(true);
            mUIService = component.Site.GetService<IUIService>(true);
            mTypeResolutionService = component.Site.GetService<ITypeResolutionService>(true);

        }

        /// <summary>
        /// Unitialize the designer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mDesignerHost != null)
                {
                    // Cleanup runs while the host is still referenced, before the handler is
                    // detached and the reference dropped.
                    RootDesignerHelper.UnloadCleanup(mDesignerHost);
                    mDesignerHost.LoadComplete -= OnLoadComplete;
                    mDesignerHost = null;
                }

                if (mUndoEngine != null)
                {
                    // Detaching stops the engine from holding this designer and from calling it
                    // after disposal.
                    mUndoEngine.Undoing -= UndoEngine_Undoing;
                    mUndoEngine.Undone -= UndoEngine_Undone;
                    mUndoEngine = null;
                }
                mDesignerShell = null;
                mUIService = null;
                mTypeResolutionService = null;
                mDesignerHost = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region private methods...
        /// <summary>
        /// Invoked when the load of the designer is complete.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> object.</param>
        private void OnLoadComplete(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from a LoadComplete override are traced and published, then rethrown
                // to the host's event.
                LoadComplete();
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.DESIGNER,"Error loading designer.");
                Diagnostic.PublishException(ex, null);               
                throw;
            }
        }
        
        /// <summary>
        /// Invoked when designer host is activated.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> object.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private void OnActivated(object sender, EventArgs e)
        {
            IDesignerHost host = sender as IDesignerHost;
            if (host != null)
            {
                // Unsubscribing at once means the engine is looked up and hooked only on the first
                // activation.
                host.Activated -= OnActivated;

                mUndoEngine = mDesignerHost.GetService(typeof(UndoEngine)) as UndoEngine;
                // The host may offer no undo engine. Then no undo events are forwarded, and the
                // undo methods only track counts.
                if (mUndoEngine != null)
                {
                    mUndoEngine.Undoing += UndoEngine_Undoing;
                    mUndoEngine.Undone += UndoEngine_Undone;
                }
            }
        }

        /// <summary>
        /// Occurs when a change is being undone.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The parameter data for the event.</param>
        private void UndoEngine_Undoing(object sender, EventArgs e)
        {
            try
            {
                // Handler exceptions are published and shown to the user rather than propagating
                // into the undo engine.
                if (Undoing != null) Undoing(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex, null);
                mUIService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Occurs when a change has been undone.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The parameter data for the event.</param>
        private void UndoEngine_Undone(object sender, EventArgs e)
        {
            try
            {
                // As with Undoing, handler errors are published and shown to the user instead of
                // reaching the undo engine.
                if (Undone != null) Undone(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex, null);
                mUIService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Invoked when the theme has been changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> object.</param>
        private void ShellThemeService_ThemeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// True if find is supported by the designer.
        /// </summary>
        /// <returns></returns>
        public virtual bool FindSupported()
        {
            return true;
        }
        #endregion

        #region Fields...
        /// <summary>Cache of toolbox item support, keyed by the item's hash code.</summary>
        private Dictionary<int, bool> mSupportedToolboxItems = new Dictionary<int, bool>(20);

        /// <summary>The designer host.</summary>
        private IDesignerHost mDesignerHost;

        /// <summary>The designer shell</summary>
        private IDesignerShell mDesignerShell;

        /// <summary>The UI service.</summary>
        private IUIService mUIService;

        /// <summary>The undo engine.</summary>
        private UndoEngine mUndoEngine;

        /// <summary>The type resolution service.</summary>
        private ITypeResolutionService mTypeResolutionService;

        /// <summary>Nesting count of undo disable requests.</summary>
        private int mUndoCount;

        /// <summary>The undo engine state saved when undo was toggled.</summary>
        private bool mUndoStatus; 
        #endregion
    }
}
