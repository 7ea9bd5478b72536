/*
 * Modal editor for a RestClient's authorization header string. It opens
 * AuthorizationHeaderEditorForm with the current value and returns the form's HeaderValue. The
 * original value is returned when the owner is not a RestClient or when the form throws. In that
 * case the error is shown through the site's IUIService if one is available.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using RaltaRix.Design;

namespace RaltaRix.Controls.Design.RESTClient
{
    public class AuthorizationHeaderEditor : AbstractModalUITypeEditor
    {
        protected override object ShowDialog(IWindowsFormsEditorService editorService, object parent, object value)
        {
           RestClient mClient = parent as RestClient;
            string mHeader = value as string;
            if (mClient == null)
                return value;

            try
            {
                using (AuthorizationHeaderEditorForm form = new AuthorizationHeaderEditorForm(mHeader))
                {
                    form.ShowDialog();

                    return form.HeaderValue;
                }
            }
            catch (Exception exp)
            {
                // The null-conditional covers a parent that is not an IComponent, which leaves svc
                // null so the error is not shown.
                IUIService svc = (parent as IComponent)?.Site.GetService(typeof(IUIService)) as IUIService;
                if (svc != null)
                    svc.ShowError(exp);
            }

            return value;
        }
    }
}
