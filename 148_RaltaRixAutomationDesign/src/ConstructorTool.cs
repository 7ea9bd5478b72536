/*
 * Shows the create-instance popup when the user clicks empty space on the automation designer, so
 * a new node can be made there. The tool is bound to an AutomationDesignerControl when it is
 * constructed. Start preloads the popup's types under a wait cursor and then shows a custom
 * cursor. DoMouseDown opens the popup at the click point, and Stop puts the view's default cursor
 * back.
 */
using System;

using Northwoods.Go;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// Provides intellisense for creating instances of types that interact with Object Pool, creating automation context
    /// </summary>
    public class ConstructorTool : GoTool
    {
        /// <summary>
        /// Constructs <see cref="ConstructorTool"/>
        /// </summary>
        /// <param name="view">Automation designer view</param>
        public ConstructorTool(GoView view) : base(view)
        {
            // The view must be an AutomationDesignerControl; for any other view this field stays
            // null, and DoMouseDown and Start would then throw.
            mAutomationView = view as AutomationDesignerControl;
        }

        AutomationDesignerControl mAutomationView;

        /// <summary>
        /// Overrides the default mouse down behavior of the GoTool.  
        /// </summary>
        public override void DoMouseDown()
        {
            // Picking uses document coordinates, but the popup is placed with ViewPoint, the
            // control-relative position of the same click.
            GoObject selectedObject = View.PickObject(true, false, LastInput.DocPoint, false);
            // this is a new action to create a node
            if (selectedObject == null)
            {
                // Clicks that land on an existing object fall through and do nothing here.
                mAutomationView.CreateInstanceIntellisense.Location = LastInput.ViewPoint;
                mAutomationView.CreateInstanceIntellisense.PopUp();
            }
            
        }
        
        /// <summary>
        /// Overrides the GoTool's default mouse move behavior.
        /// </summary>
        public override void DoMouseMove()
        {
        }

        /// <summary>
        /// Overrides the <see cref="GoTool"/> default Start method
        /// </summary>
        public override void Start()
        {
            // PreloadTypes can take a noticeable time, so the wait cursor is shown while it runs.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                mAutomationView.CreateInstanceIntellisense.PreloadTypes();
            }
            finally
            {
                // The finally block restores the cursor even if preloading throws.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            // The cursor is loaded from an embedded resource that sits beside this type.
            View.Cursor = new System.Windows.Forms.Cursor(this.GetType(), "Images.Constructor.cur");
        }

        /// <summary>
        /// Overrides the GoTool's default Stop behavior.
        /// </summary>
        public override void Stop()
        {
            View.Cursor = View.DefaultCursor;
        }
    }
}
