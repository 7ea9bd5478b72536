/*
 * Wraps a legacy Windows Forms adapter designer tab in a WindowsFormsHost so it can be shown as a
 * WPF FrameworkElement.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Adapters.Design;
using Torrovio.RaltaRix;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows;

namespace Torrovio.Applications.Design.Services
{
#pragma warning disable SA1206 // Declaration keywords should follow order
    [Service(typeof(ILegacyAdapterDesignerLoaderService), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer | SupportedContainers.Studio)]
    #pragma warning restore SA1206 // Declaration keywords should follow order
    [ExcludeFromCodeCoverage]
    public class LegacyAdapterDesignerLoaderService : ILegacyAdapterDesignerLoaderService
    {
        #region Public Methods .............................

        public FrameworkElement GetLegacyDesignerTab(IAdapterDesignerControlTab tab)
        {
            // Only tabs that are Windows Forms controls can be hosted; any other implementation is
            // rejected with an ArgumentException naming the received type.
            if (!(tab is Control winFormControl))
            {
                throw new ArgumentException($"{typeof(Control)} was expected - {tab.GetType()} received instead.", nameof(tab));
            }

            // Fill docking makes the control take up the host's whole area as the host resizes.
            winFormControl.Dock = DockStyle.Fill;

            var winformHost = new WindowsFormsHost() { Child = winFormControl, AllowDrop = true };
            var element = (FrameworkElement)winformHost;

            // Need this in order for drag over events to work (DragDrop does not work as we have our own implementation).
            return element;
        }

        #endregion
    }
}
