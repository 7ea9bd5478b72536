using System;
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Design;

namespace RaltaRix.Automation.Design
{

    /// <summary>
    /// A UITypeEditor for <see cref="ExceptionTypeInfo"/> properties: the exception a Catch block catches.
    /// </summary>
    /// <seealso cref="System.Drawing.Design.UITypeEditor" />
    public class ExceptionTypeInfoEditor : UITypeEditor
    {

        /// <summary>
        /// Gets the editor style.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Edits the value: picks an exception type in the Pick Type window, which lists the types
        /// derived from <see cref="Exception"/>.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="provider">The service provider.</param>
        /// <param name="value">The editor.</param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
            {
                return value;
            }

            IAutomationUIBridge bridge = provider.GetService(typeof(IAutomationUIBridge)) as IAutomationUIBridge;
            if (bridge == null)
                throw new ServiceNotAvailableException(typeof(IAutomationUIBridge));

            Type selectedType = bridge.ShowFilteredPickTypeWindow(typeof(Exception));
            if (selectedType == null)
            {
                return value;
            }

            return new ExceptionTypeInfo(selectedType);
        }

    }
}
