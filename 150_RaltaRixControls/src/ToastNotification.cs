/*
 * Shows a short-lived toast message. Designer-editable properties hold the display time,
 * placement, exit effect and colours, and the constructor seeds each of them with a default. Show
 * reads them all at call time and passes them, together with the message and a severity icon, to
 * ToastHelper.Toast.
 */
using System.Windows;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;

namespace RaltaRix.Controls
{
    [ToolboxBitmap(typeof(ToastNotification), "Toast.bmp")]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [DefaultConnectableMember("Show", System.Reflection.MemberTypes.Method), StartingMember("Show", System.Reflection.MemberTypes.Method)]
    public class ToastNotification : Component
    {
        /// <summary>
        /// Measured in milliseconds, so a toast stays for 3 seconds unless DisplayTime is changed.
        /// </summary>
        private const int DEFAULT_DISPLAY_TIME = 3000;
        private const ToastHelper.Alignment DEFAULT_ALIGNMENT = ToastHelper.Alignment.MIDDLE_CENTER;
		private const ToastHelper.ExitStyle DEFAULT_EXIT_STYLE = ToastHelper.ExitStyle.FADE_OPACITY;

        #region Properties
        [Category("Appearance"), Description("Time in milliseconds for the notification to be displayed."), MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
        public int DisplayTime { get; set; }

        [Category("Appearance"), Description("The alignment of the notification."), MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public ToastHelper.Alignment Alignment { get; set; }

        [Category("Appearance"), Description("The exit style of the notification."), MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public ToastHelper.ExitStyle ExitStyle { get; set; }

        [Category("Appearance"), Description("The color of the toast background."), MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public System.Drawing.Color BackgroundColor { get; set; }

        [Category("Appearance"), Description("The color of the toast text."), MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public System.Drawing.Color TextColor { get; set; }
        #endregion

        /// <summary>
        /// Instance readonly initialisers run before the constructor body, so the constructor can
        /// copy these colours into the properties.
        /// </summary>
        private readonly System.Drawing.Color DEFAULT_BACKGROUND = System.Drawing.Color.Black;
        private readonly System.Drawing.Color DEFAULT_TEXT_COLOR = System.Drawing.Color.White;

        public ToastNotification()
        {
            this.DisplayTime = DEFAULT_DISPLAY_TIME; 
            this.Alignment = DEFAULT_ALIGNMENT;
            this.ExitStyle = DEFAULT_EXIT_STYLE;
            this.BackgroundColor = DEFAULT_BACKGROUND;
            this.TextColor = DEFAULT_TEXT_COLOR;
        }

        #region RaltaRix Interaction Methods
        /// <summary>
        /// Builds a new ToastWindowStyle on every call, so property changes made between calls take
        /// effect on the next toast. Nothing is kept from one call to the next.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.OM_PUBLIC), Description("Show a toast message with an icon to indicate severity.")]
		public void Show(string message, ToastHelper.Icons severity) 
		{
			ToastHelper.Toast(
                message, 
                DisplayTime, 
                ExitStyle,
				severity, 
                Alignment, 
				new ToastWindowStyle()
				{
					Foreground = this.TextColor,
					Background = this.BackgroundColor
				}
            ); 			
		}
        #endregion
    }
}
