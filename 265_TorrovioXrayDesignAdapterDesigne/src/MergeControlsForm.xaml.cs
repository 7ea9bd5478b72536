/*
 * Runs a modal dialog for merging two ghosts, where the user keeps either the compare ghost or the
 * selected ghost and may tick chkDisableAttributes. ShowForm builds the window, blocks on
 * ShowDialog and copies the radio and checkbox state into its out parameters only when the dialog
 * returns true. While it is open, the window listens to the owner's CompareOptionRemoved event and
 * closes with false if either ghost it shows is removed.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    /// <summary>
    /// Interaction logic for MergeControlsForm.xaml
    /// </summary>
    public partial class MergeControlsForm : Window
    {
        private CompareControlsForm mOwner;

        private MergeControlsForm(CompareGhostViewModel compareVM, CompareGhostViewModel selectedVM, 
            string controlType, IEnumerable<CompareAttributeViewModel> attributes, CompareControlsForm owner)
        {
            mOwner = owner;
            // The handler is removed again in Window_Closed, so the owner stops calling into this
            // dialog once it has closed.
            mOwner.CompareOptionRemoved += Owner_CompareOptionRemoved;

            InitializeComponent();

            rbtnCompareName.Content = compareVM.DisplayName;
            // Tag holds HasControl so btnSave_Click can unbox it with a (bool) cast and tell
            // whether the side not chosen already owns a control.
            rbtnCompareName.Tag = compareVM.HasControl;

            rbtnSelectedName.Content = selectedVM.DisplayName;
            rbtnSelectedName.Tag = selectedVM.HasControl;

            lblControlType.Text = controlType;

            lvAttributes.ItemsSource = attributes;

            // When exactly one ghost has a control, only that side can be picked. Otherwise both
            // stay enabled and compare is the default, so one radio button is always checked.
            if (compareVM.HasControl == true && selectedVM.HasControl == false)
            {
                rbtnCompareName.IsChecked = true;
                rbtnCompareName.IsEnabled = true;
                rbtnSelectedName.IsEnabled = false;
            }
            else if (selectedVM.HasControl == true && compareVM.HasControl == false)
            {
                rbtnSelectedName.IsChecked = true;
                rbtnCompareName.IsEnabled = false;
                rbtnSelectedName.IsEnabled = true;
            }
            else
            {
                rbtnCompareName.IsChecked = true;
                rbtnCompareName.IsEnabled = true;
                rbtnSelectedName.IsEnabled = true;
            }
        }

        // When Show Dialog is invoked, the code is synchronus so we can use bool params to get results.
        public static bool ShowForm(CompareGhostViewModel compareVM, CompareGhostViewModel selectedVM, 
            string controlType, IEnumerable<CompareAttributeViewModel> attributes, CompareControlsForm owner, 
            out bool isCompareChosen, out bool disableAttributesOnTad)
        {
            // These are the values the caller gets when the dialog is cancelled or closed without
            // saving.
            isCompareChosen = true;
            disableAttributesOnTad = false;

            var win = new MergeControlsForm(compareVM, selectedVM, controlType, attributes, owner);
            // ShowDialog returns only after the window closes, and a null result becomes false.
            var result = win.ShowDialog().GetValueOrDefault();

            if (result == true)
            {
                disableAttributesOnTad = win.chkDisableAttributes.IsChecked.GetValueOrDefault();
                // Because one radio button is always checked, false here means the selected ghost
                // was kept.
                isCompareChosen = win.rbtnCompareName.IsChecked.GetValueOrDefault();
            }

            return result;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // One will always be checked, so we should be able to assume either the rbtnCompare name is checked,
            // or rbtnSelected name is checked, and that option is already set.  Prompt if desired value has control.
            var delItem = false;
            var itemName = string.Empty;

            // Keeping one side while the other has a control deletes that control. For example,
            // with compare checked and the selected Tag true, the warning names the selected
            // ghost.
            if (rbtnCompareName.IsChecked.GetValueOrDefault() && (bool)rbtnSelectedName.Tag)
            {
                delItem = true;
                itemName = rbtnSelectedName.Content.ToString();
            }
            else if (rbtnSelectedName.IsChecked.GetValueOrDefault() && (bool)rbtnCompareName.Tag)
            {
                delItem = true;
                itemName = rbtnCompareName.Content.ToString();
            }

            if (delItem)
            {
                // Any answer other than OK returns without setting DialogResult, which leaves the
                // dialog open for another choice.
                if (MessageBox.Show($"Merging these ghosts will delete {itemName} and break one or more interrogated controls. Are you sure you want to merge these Ghosts?", "Existing Controls", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                    return;
            }

            // Set the return value
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Owner_CompareOptionRemoved (object sender, CompareOptionRemovedArgs e)
        {
            // The controls are read on the window's dispatcher thread, so this works whichever
            // thread raises the event.
            Dispatcher.Invoke(() =>
            {
                // Options are matched by display name. Losing the compare ghost closes the dialog
                // silently, while losing the selected one also shows a warning.
                if (e.OptionDisplayName == rbtnCompareName.Content.ToString())
                {
                    this.DialogResult = false;
                    this.Close();
                }
                else if (e.OptionDisplayName == rbtnSelectedName.Content.ToString())
                {
                    this.DialogResult = false;
                    MessageBox.Show($"{e.OptionDisplayName} has been matched to an existing control, aborting merge.", "Miscrosoft Visual Studio", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.Close();
                }
            });
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            mOwner.CompareOptionRemoved -= Owner_CompareOptionRemoved;
        }
    }
}
