/*
 * Provides a property-grid drop-down editor for Type values. A single ListBox, filled once with
 * TypeTypeConverter.DEFAULT_TYPE_NAMES, is reused for every edit. EditValue sizes the list to its
 * widest entry and shows it through the editor service; picking an entry closes the drop-down. The
 * chosen name is turned into a Type by TypeTypeConverter, or, for "Browse...", by the
 * IAutomationUIBridge type-picker window. Dismissing the list without a choice returns the
 * original value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Design;

namespace RaltaRix.Design
{

    /// <summary>
    /// A UITypeEditor for <see cref="Type"/> properties.
    /// </summary>
    /// <seealso cref="System.Drawing.Design.UITypeEditor" />
    public class TypeUITypeEditor : UITypeEditor
    {

        /// <summary>
        /// Shared by every edit through this editor instance, so its selection must be reset before
        /// each drop-down.
        /// </summary>
        private ListBox mListBox;
        /// <summary>
        /// Non-null only while a drop-down is open; the selection handler uses it to decide whether
        /// to close.
        /// </summary>
        private IWindowsFormsEditorService mEditorService;

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeUITypeEditor"/> class.
        /// </summary>
        public TypeUITypeEditor()
        {
            mListBox = new ListBox();
            mListBox.Items.AddRange(TypeTypeConverter.DEFAULT_TYPE_NAMES);
            mListBox.SelectedIndexChanged += new EventHandler(MListBox_SelectedIndexChanged);
            mListBox.IntegralHeight = false;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the list box.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the service after closing means later selection changes, such as the reset
            // in EditValue, do not try to close a drop-down that is no longer shown.
            if (mEditorService != null)
            {
                mEditorService.CloseDropDown();
                mEditorService = null;
            }
        }

        /// <summary>
        /// Updates the size of the drop down.
        /// </summary>
        private void UpdateDropDownSize()
        {
            // Calculate max width
            int width = 0;
            using (Graphics g = mListBox.CreateGraphics())
            {
                foreach (object item in mListBox.Items)
                {
                    if (item != null)
                    {
                        width = Math.Max(width,
                            (int)Math.Ceiling(g.MeasureString(item.ToString(), mListBox.Font).Width));
                    }
                }
            }

            // Adjust for border and scroll bar
            Size border = SystemInformation.Border3DSize;
            // For example, a widest item of 120 px, a 17 px scroll bar and a 2 px border give a
            // list width of 120 + 17 + 4 = 141.
            int scrollBarWidth = SystemInformation.VerticalScrollBarWidth + border.Width * 2;

            mListBox.Width = width + scrollBarWidth;

            int minHeight = mListBox.ItemHeight + border.Height * 2;
            // With ItemHeight 13, 25 items and a 2 px border, the height is PreferredHeight
            // clamped between 17 and 13*10+4 = 134, so at most ten rows show.
            int maxHeight = mListBox.ItemHeight * Math.Min(mListBox.Items.Count, 10) + border.Height * 2;
            mListBox.Height = Math.Max(minHeight, Math.Min(maxHeight, mListBox.PreferredHeight));
        }

        /// <summary>
        /// Gets the editor style.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// Edits the value.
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

            IWindowsFormsEditorService service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (service == null)
            {
                return value;
            }

            // The service is cleared before the selection is reset, so the SelectedIndexChanged
            // this raises does not close anything. It is set again just before the list is shown.
            mEditorService = null;
            mListBox.SelectedIndex = -1;
            mEditorService = service;
            UpdateDropDownSize();
            // DropDownControl blocks until the drop-down closes, so the selection read below is
            // the user's choice.
            service.DropDownControl(mListBox);

            string selectedItem = mListBox.SelectedItem as string;
            // SelectedItem is null when the list was dismissed without a choice, because the
            // selection was reset to -1.
            if (selectedItem == null)
            {
                return value;
            }

            Type selectedType;
            if (selectedItem == "Browse...")
            {
                IAutomationUIBridge bridge = provider.GetService(typeof(IAutomationUIBridge)) as IAutomationUIBridge;
                // A missing bridge service throws instead of returning the original value.
                if (bridge == null)
                    throw new ServiceNotAvailableException(typeof(IAutomationUIBridge));
                selectedType = bridge.ShowPickTypeWindow();
            }
            else
            {
                TypeTypeConverter converter = new TypeTypeConverter();
                // The `as` cast returns null when the converter does not yield a Type, and that
                // null becomes the new value.
                selectedType = converter.ConvertFromInvariantString(selectedItem) as Type;
            }

            return selectedType;
        }

    }
}
