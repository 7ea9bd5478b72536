/*
 * A modal WPF window edits the IdentifierPropertyName of a ControlIdTechniqueConfig, and a
 * UITypeEditor opens it. The text box is filled from the config when the window is constructed.
 * Save runs three checks in order: the text is not blank, it uses only allowed characters, and no
 * segment between semicolons is empty. Save stops at the first failure and shows a message box.
 * Only when all three checks pass is the text written back to the same config object. The editor
 * returns the instance it was given, whether or not it changed.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using RaltaRix;
using RaltaRix.Virtual;
using System.Windows;
using System.Windows.Forms.Design;
using System.Windows.Input;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.ComponentModel;

namespace Torrovio.Xray.Design.AdapterDesignerTab.TechniqueEditors
{
	/// <summary>
	/// Interaction logic for UniqueIdentifierTechniqueEditorWindow.xaml
	/// </summary>
	public partial class UniqueIdTechniqueEditorWindow : Window
	{
        /// <summary>
        /// Instance that was opened for editing. This will be modified by the modal UI. Only modified if the OK button is clicked.
        /// </summary>
        private ControlIdTechniqueConfig mTechnique;

        /// <summary>
        /// Magic string for the fingerprint of the control
        /// </summary>
        private const string FINGERPRINT_STRING = "$fingerprint";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="technique">The technique to edit.</param>
        public UniqueIdTechniqueEditorWindow(ControlIdTechniqueConfig technique)
        {
            InitializeComponent();

            mTechnique = technique;
            txtAttribute.Text = technique.IdentifierPropertyName;

        }


        /// <summary>
        /// Pressing the left mouse button on an unhandled area of the window drags the window.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string idProperties = txtAttribute.Text;

            // Empty, null and whitespace-only input is rejected before the pattern check, so the
            // later checks always see some non-space character.
            if (string.IsNullOrWhiteSpace(idProperties))
            {
                MessageBox.Show(
                    $"Identifier property name(s) must be a non-empty string.",
                    "Invalid value",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
                return;
            }


            // The pattern [^\w;] finds any character that is neither a word character nor a
            // semicolon. For example, "Name;AutomationId" passes and "Name Id" fails. The exact
            // string $fingerprint is let through even though its $ would otherwise fail, but it
            // cannot be combined with other names.
            if (Regex.IsMatch(idProperties, @"[^\w;]") && !idProperties.Equals(FINGERPRINT_STRING))
            {
                MessageBox.Show("Identifier property name(s) must only contain alphaNumeric characters and the underscore. Multiple names should be divided by semicolons. No spaces are allowed. $fingerprint is the only exception", "Invalid Value", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // ensure that people are always filling in the next idProps after a semicolon
            if (idProperties.Contains(";"))
            {
                // Split keeps empty pieces, so "Name;", ";Name" and "A;;B" each produce an empty
                // entry and are rejected. The string $fingerprint contains no semicolon, so this
                // check never applies to it.
                if (idProperties.Split(';').Any(s => string.IsNullOrWhiteSpace(s)))
                {
                    MessageBox.Show(
                        "Each identifier property name must be a non-empty string.",
                        "Invalid value",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
                    return;
                }
            }
            

            // The stored value is the same raw text that was validated, with no trimming or
            // splitting.
            mTechnique.IdentifierPropertyName = txtAttribute.Text;
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Closing without setting DialogResult leaves mTechnique unchanged.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }


    public class UniqueIdTechniqueEditor : UITypeEditor
    {
        /// <summary>
        /// Shows the window modally and always returns the instance it received, because changes
        /// are applied in place. Values of any other type, and null, yield null.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // pull the upsteram technique from the provided value
            ControlIdTechniqueConfig technique = value as ControlIdTechniqueConfig;
            if (technique != null)
            {
                // bring up the window
                var tEditor = new UniqueIdTechniqueEditorWindow(technique);
                tEditor.ShowDialog();
                return technique;
            }
            return null;
        }
    }
}
