using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    /// An adapter control that corresponds to Windows controls that have a ToolBar interface on which it is based.
    /// </summary>
    [ ToolboxBitmap(typeof(System.Windows.Forms.ToolStrip)), DesignerCategory("Code"), ToolboxItem(false) ]
    public class ToolBar : Control
    {
        /// <summary>
        /// Gets the <see cref="T:RaltaRix.Adapters.Targets.IToolBarTarget"/> on which this adapter is based.
        /// </summary>
        /// <value>The <see cref="T:RaltaRix.Adapters.Targets.IToolBarTarget"/> on which this adapter is based.</value>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Developer) ]
        protected virtual IToolBarTarget ToolBarTarget => ControlTarget as IToolBarTarget;

		/// <summary>
		/// Gets the number of buttons on the target ToolBar.
		/// </summary>
		/// <value>The number of buttons on the target ToolBar.</value>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual int Count => ToolBarTarget.Buttons.Count;

		/// <summary>
		/// Verifies that the target is not null and implements the IToolBarTarget interface.
		/// </summary>
		/// <returns>The target as an <see cref="IToolBarTarget"/>.</returns>
		[ MemberVisibility(MemberVisibilityLevel.Developer) ]
		protected virtual IToolBarTarget VerifyToolBarTarget()
		{
			return VerifyTarget() as IToolBarTarget;
		}

		/// <summary>
		/// Retrieves a button by its identifier.
		/// </summary>
		/// <param name="buttonId">The button identifier.</param>
		/// <returns>The matching button, or null if none is found.</returns>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual ToolBarButton FindButtonById(int buttonId)
		{
			var toolbarTarget = VerifyToolBarTarget();
		    // Stays null when no button matches.
		    ToolBarButton toolbarControl = null;

			// Only the first button with the identifier is returned, even if several share it.
			// Each call wraps that button in a new ToolBarButton instance.
			foreach (IToolBarButtonTarget button in toolbarTarget.Buttons)
			{
				if (button.ButtonId != buttonId) 
                    continue;
			    
                toolbarControl = new ToolBarButton();
			    toolbarControl.Initialize(button);
                    break;
			}

			return toolbarControl;
		}

		/// <summary>
		/// Retrieves a button by its text.
		/// </summary>
		/// <param name="buttonText">The button text.</param>
		/// <returns>The matching button, or null if none is found.</returns>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual ToolBarButton FindButtonByText(string buttonText)
		{
			var toolbarTarget = VerifyToolBarTarget();
			ToolBarButton toolbarControl = null;

			foreach (IToolBarButtonTarget button in toolbarTarget.Buttons)
			{
			    // The != operator on strings is an ordinal, case-sensitive comparison. A null
			    // buttonText matches only a button whose text is null.
			    if (button.Text != buttonText) 
                    continue;
			    
                toolbarControl = new ToolBarButton();
			    toolbarControl.Initialize(button);
                break;
			}

			return toolbarControl;
		}
		
		/// <summary>
		/// Performs the click action on a button on the target ToolBar.
		/// </summary>
		/// <param name="buttonText">The text of the button to click.</param>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
        public void PerformClick(string buttonText)
        {
			var toolBarTarget = VerifyToolBarTarget();

			// Unlike the Find methods, a null target here is logged, and the click is dropped.
			if (toolBarTarget == null)
			{
				Diagnostic.TraceError(TraceCategory.ADAPTERS, $"Target is not an ITargetToolBarTarget, will not click={buttonText}. Returning");
				return;
			}

			Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"Attempting to PerformClick button with text {buttonText}");
			// The target resolves the button by its text. What happens when no button has that
			// text is up to the target.
			toolBarTarget.PerformClick(buttonText);
        }

		/// <summary>
		/// Shows the drop down menu for a button on the target ToolBar.
		/// </summary>
		/// <param name="buttonText">The text of the button whose drop down menu will be displayed.</param>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public void ShowDropDownMenu(string buttonText)
		{
			var toolBarTarget = VerifyToolBarTarget();

			// A null target is logged, and the drop-down request is dropped.
			if (toolBarTarget == null)
			{
				Diagnostic.TraceError(TraceCategory.ADAPTERS, $"Target is not an ITargetToolBarTarget, will not open dropdown menu={buttonText}. Returning");
				return;
			}

			Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"Attempting to ShowDropDownMenu button with text {buttonText}");
			toolBarTarget.ShowDropDownMenu(buttonText);
		}

		/// <summary>
		/// Gets the type of the allowed interface.
		/// </summary>
		/// <returns><see cref="IToolBarTarget"/>.</returns>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IToolBarTarget);
		}
	}
}
