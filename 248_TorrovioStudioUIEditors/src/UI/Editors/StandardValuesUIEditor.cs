/*
 * UITypeEditor that shows a type's standard values as a drop-down list and returns the value
 * picked. EditValue fills one reused StandardValuesListBox from the editor service, sizes it and
 * passes it to DropDownControl. That call blocks until the list's selection change calls
 * CloseDropDown. Dispose detaches the handler and releases the list box.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Torrovio.Core.UI;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.UI.Editors.Services;

namespace Torrovio.Studio.UI.Editors.UI.Editors
{
    /// <summary>
    /// This implements a type editor for types with standard values.
    /// A dropdown list of all the available values is displayed
    /// for the item being edited.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [ReadOnlyEditor]
    internal class StandardValuesUIEditor : UITypeEditor, IDisposable
    {
        private readonly IUIEditorViewService mEditorViewService;
        private readonly IUIEditorService mEditorService;
        private StandardValuesListBox mListbox;
        private IWindowsFormsEditorService mWindowsFormsEditorService;

        public StandardValuesUIEditor(Type type)
        {
        }

        public StandardValuesUIEditor(IUIEditorViewService editorViewService, IUIEditorService editorService)
        {
            if (editorViewService == null)
            {
                throw new ArgumentNullException("editorViewService");
            }
            if (editorService == null)
            {
                throw new ArgumentNullException("editorService");
            }
            mEditorViewService = editorViewService;
            mEditorService = editorService;
        }

        /// <summary>
        /// DropDown makes the hosting grid offer a drop-down button that leads to EditValue.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider serviceProvider, object value)
        {
            // acquire an editor service to display a drop-down list
            mWindowsFormsEditorService ??= serviceProvider.GetService<IWindowsFormsEditorService>(true);

            // The service found on the first call is kept for later calls. When none is available,
            // the value is returned unchanged.
            if (mWindowsFormsEditorService != null)
            {
                // The list box and its handler are created only once, so the subscription is never
                // repeated.
                if (mListbox == null)
                {
                    mListbox = new StandardValuesListBox(mEditorViewService, mEditorService);
                    mListbox.SelectedIndexChanged += OnListBoxChanged;
                }

                object[] standardValues = mEditorService.GetStandardValues();

                mListbox.Items.Clear();
                int largestItemWidth = 0;
                int listBoxHeight = 0;
                Font objFont = mListbox.Font;
                using (var g = mListbox.CreateGraphics())
                {
                    foreach (var standardValue in standardValues)
                    {
                        // Nulls and values already listed are skipped, and Items.Contains compares
                        // with Equals. The height of each kept value's text adds to the running
                        // list height.
                        if (standardValue != null && !mListbox.Items.Contains(standardValue))
                        {
                            string valueText = mEditorService.GetValueAsText(standardValue);
                            largestItemWidth = (int)Math.Max(largestItemWidth, g.MeasureString(valueText, objFont).Width);
                            listBoxHeight += (int)g.MeasureString(valueText, objFont).Height;
                            mListbox.Items.Add(standardValue);
                        }
                    }
                }
                if (mEditorService.GetPaintValueSupported())
                {
                    largestItemWidth += StandardValuesListBox.PAINT_VALUE_WIDTH;
                }

                // This may raise SelectedIndexChanged before anything is shown. With
                // UIEditorProvider, CloseDropDown then does nothing because no visible form exists
                // yet.
                mListbox.SelectedItem = value;
                mListbox.ItemHeight = objFont.Height;
                // For example, five 18-pixel rows give 92, which wins whenever the preferred
                // height, capped at 200, is smaller.
                mListbox.Height = Math.Max(listBoxHeight + 2, Math.Min(200, mListbox.PreferredHeight));
                // Converts the view width from WPF units to pixels using the ratio of the two
                // work-area widths. At 1920 pixels over 1536 units, a 200-unit view becomes 250
                // pixels wide.
                mListbox.Width = (int)(mEditorViewService.Width * (double)System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width/SystemParameters.WorkArea.Width);

                mWindowsFormsEditorService.DropDownControl(mListbox);

                // if the user selected an item off of the list, reflect that in the property grid
                if (mListbox?.SelectedItem != null)
                {
                    return mListbox.SelectedItem;
                }

                // With no selection, such as a value absent from the list, the original value is
                // kept.
                return value;
            }

            return value;
        }

        public void Dispose()
        {
            if (mListbox != null)
            {
                mListbox.SelectedIndexChanged -= OnListBoxChanged;
                mListbox.Dispose();
                mListbox = null;
            }
        }

        /// <summary>
        /// Closes the drop-down once the selected index of <see cref="mListbox"/> changes
        /// </summary>
        /// <param name="sender">The source of this event</param>
        /// <param name="e">An <see cref="EventArgs"/> that holds the event data</param>
        private void OnListBoxChanged(object sender, EventArgs e)
        {
            mWindowsFormsEditorService.CloseDropDown();
        }
    }
}
