/*
 * Supplies fixed design-time colors through IShellThemeService, registered by its Service
 * attribute as a singleton for the listed containers. The colors are constant, and nothing in this
 * class raises ThemeChanged.
 */
using System.Drawing;
using Torrovio.RaltaRix;
using RaltaRix;
using System;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;
using SupportedContainers = Torrovio.RaltaRix.SupportedContainers;

namespace RaltaRix.Design
{
	/// <summary>
	/// Implementation of IThemeService to expose theming properties to this application at design time.
	/// </summary>
	[Service(typeof(IShellThemeService), ServiceType.Singleton, SupportedContainers.AutomationDirectorIDE | SupportedContainers.Studio)]
	public class ShellThemeService : IShellThemeService
	{
		#region Events
		/// <summary>
		/// Notifies attached parties that the current theme has changed.
		/// </summary>
		public event EventHandler ThemeChanged;
		#endregion

		/// <summary>
		/// Gets the color of the requested piece of UI.
		/// </summary>
	    /// <param name="color">The color.</param>
	    /// <returns></returns>
		public Color GetAutomationColor(AutomationColors color)
		{
            // Only DesignerReadonlyBack differs: it returns BurlyWood. DesignerBack and any other
            // value return White.
            switch (color)
            {
                case AutomationColors.DesignerBack:
                    return Color.White;
                case AutomationColors.DesignerReadonlyBack:
                    return Color.BurlyWood;
                default:
                    return Color.White;
            }
		}
	}
}
