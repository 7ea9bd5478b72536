/*
 * Finds an icon for the running application: the icon of the first open Windows Forms form,
 * otherwise the icon associated with the process's main module file, otherwise null.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Design
{
    public static class IconHelper
    {
        public static Icon GetApplicationMainFormIcon()
        {
            // The first entry in Application.OpenForms is used, and its Icon property may itself
            // be null.
            if (Application.OpenForms != null && Application.OpenForms.Count > 0)
            {
                return Application.OpenForms[0].Icon;
            }

            // Fallback for when no form is open, for example before the main window has been
            // shown.
            ProcessModule mainModule = Process.GetCurrentProcess().MainModule;
            if (mainModule != null)
            {
                return Icon.ExtractAssociatedIcon(mainModule.FileName);
            }

            return null;
        }
    }
}
