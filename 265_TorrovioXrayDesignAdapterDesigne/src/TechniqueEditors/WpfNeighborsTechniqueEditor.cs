/*
 * A modal WPF window edits the two tolerances of a NeighborsTechniqueConfig, and a UITypeEditor
 * opens that window. The window copies the config's Y_Tolerance and X_Tolerance into two text
 * boxes when it is constructed. Save parses both boxes, shows every error in one message box, and
 * writes back to the same config object only when both values are non-negative integers. Cancel
 * closes without touching the config. The editor always returns the instance it received, so
 * changes reach the caller through the shared object reference rather than through a new value.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using RaltaRix;
using System.Windows.Interop;
using Torrovio.Xray.Design.AdapterDesignerTab.TechniqueEditors;
using RaltaRix.Virtual;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;

namespace Torrovio.Xray.Design.AdapterDesignerTab.TechniqueEditors
{
	/// <summary>
	/// Interaction logic for NeighborsTechniqueEditorWindow.xaml
	/// </summary>
	public partial class NeighborsTechniqueEditorWindow : Window
	{
        /// <summary>
        /// Instance that was opened for editing. This will be modified by the modal UI. Only modified if the OK button is clicked.
        /// </summary>
        private NeighborsTechniqueConfig mTechnique;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="technique">The technique to edit.</param>
        public NeighborsTechniqueEditorWindow(NeighborsTechniqueConfig technique)
        {
            InitializeComponent();

            mTechnique = technique;
            txtYTolerance.Text = technique.Y_Tolerance.ToString();
            txtXTolerance.Text = technique.X_Tolerance.ToString();

        }


        /// <summary>
        /// Pressing the left mouse button on any part of the window that does not handle the press
        /// itself starts a drag that moves the window; DragMove runs after the base handler.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Both fields are parsed before anything is reported, so the user sees every problem
            // at once, joined by blank lines.
            int yTolerance = 0;
            int xTolerance = 0;
            var errorMessages = new List<string>();

            if (!ParseTolerance(txtXTolerance.Text, out xTolerance))
            {
                errorMessages.Add("Left and Right tolerance must be a non-negative integer value.");
            }

            if (!ParseTolerance(txtYTolerance.Text, out yTolerance))
            {
                errorMessages.Add("Top and Bottom tolerance must be a non-negative integer value.");
            }

            if (errorMessages.Count > 0)
            {
                MessageBox.Show(
                    string.Join("\n\n", errorMessages),
                    "Invalid value",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
                return;
            }

            // These writes are reached only after both values pass validation, so the config is
            // never left with one tolerance updated and the other not.
            mTechnique.Y_Tolerance = yTolerance;
            mTechnique.X_Tolerance = xTolerance;
            // Marks the dialog as accepted for whoever called ShowDialog.
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// The result is true only for text that int.TryParse accepts with a value of zero or more.
        /// For example, "5" gives true and 5, "-1" gives false with value -1, and "abc" gives false
        /// with value 0.
        /// </summary>
        private bool ParseTolerance(string input, out int value)
        {
            if (!int.TryParse(input, out value)) // Not a valid int
            {
                return false;
            }

            return value >= 0;
        }

        /// <summary>
        /// Closing without setting DialogResult leaves mTechnique exactly as it was opened.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }


    public class NeighborsTechniqueEditor : UITypeEditor
    {
        /// <summary>
        /// Opens the window modally and returns the same instance whether Save or Cancel was
        /// clicked, because edits are applied in place. Any value that is not a
        /// NeighborsTechniqueConfig, including null, produces null.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // pull the upsteram technique from the provided value
            NeighborsTechniqueConfig technique = value as NeighborsTechniqueConfig;
            if (technique != null)
            {
                // bring up the window
                var tEditor = new NeighborsTechniqueEditorWindow(technique);
                tEditor.ShowDialog();
                return technique;
            }
            return null;
        }
    }
}
