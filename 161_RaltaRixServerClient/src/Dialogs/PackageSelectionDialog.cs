/*
 * Shows package assignments in a single-select list and hands back the chosen one. The constructor
 * copies and sorts the input by package name, fills one row per assignment, stores the assignment
 * in the row's Tag and selects the first row. Selection changes turn the OK button on or off, and
 * double-clicking a row presses OK. When the form closes with an OK result, FormClosing reads the
 * selected row's Tag into PackageAssignment, so callers read that property only after ShowDialog
 * returns OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

using RaltaRix.Server.Client.Entities;
using RaltaRix.Server.Client.Properties;

namespace RaltaRix.Server.Client.Dialogs
{
    public partial class PackageSelectionDialog : Form
    {
        #region PackageSorter

        /// <summary>
        /// Orders assignments by PackageName, ignoring case and using the invariant culture, with
        /// null entries placed after all non-null ones.
        /// </summary>
        private class PackageSorter : IComparer<IPackageAssignment>
        {
            #region IComparer<PackageAssignment> Members

            public int Compare(IPackageAssignment x, IPackageAssignment y)
            {
                if (x == null && y == null)
                {
                    return 0;
                }
                // A non-null x sorts before a null y (and the next check does the reverse), so
                // nulls end up at the end of the list.
                if (y == null)
                {
                    return -1;
                }
                if (x == null)
                {
                    return 1;
                }
                // Example: "alpha" and "Beta" compare as "alpha" < "beta", so "alpha" is listed
                // first even though 'B' < 'a' by code point.
                return string.Compare(x.PackageName, y.PackageName, true, System.Globalization.CultureInfo.InvariantCulture);
            }

            #endregion
        }

        #endregion PackageSorter

        #region Properties

        /// <summary>
        /// Stays null unless the dialog closes with DialogResult.OK.
        /// </summary>
        public Entities.PackageAssignment PackageAssignment { get; private set; }

        #endregion Properties

        #region  Constructor

        /// <summary>
        /// Throws before any control is built if the sequence is null; the offline flag only
        /// changes the window caption.
        /// </summary>
        public PackageSelectionDialog(IEnumerable<IPackageAssignment> packageAssignments, bool offline)
        {
            if (packageAssignments == null)
            {
                throw new ArgumentNullException("packageAssignments");
            }

            InitializeComponent();

            this.Icon = Resources.Torrovio_Icon;

            if (offline)
            {
                this.Text = Resources.Dialog_Caption_PackageSelection_Offline;
            }
            else
            {
                this.Text = Resources.Dialog_Caption_PackageSelection;
            }

            PopulatePackageListView(packageAssignments);
        }

        #endregion  Constructor

        #region Methods

        private void PopulatePackageListView(IEnumerable<IPackageAssignment> packageAssignments)
        {
            // Sorts a copy, so the caller's sequence keeps its own order.
            List<IPackageAssignment> assignments = new List<IPackageAssignment>(packageAssignments);
            assignments.Sort(new PackageSorter());

            // EndUpdate sits in the finally block, so the list view resumes painting even if
            // reading an assignment throws part way.
            lvPackages.BeginUpdate();

            try
            {
                lvPackages.Items.Clear();

                foreach (var assignment in assignments)
                {
                    var item = lvPackages.Items.Add(assignment.PackageName);
                    item.Tag = assignment;
                    // Subitems must be added in the designer's column order: Deployment Level,
                    // Configuration, then Version.
                    item.SubItems.Add(assignment.PackageDeploymentLevel);
                    item.SubItems.Add(assignment.ConfigurationName);
                    item.SubItems.Add(assignment.VersionString);
                }
            }
            finally
            {
                lvPackages.EndUpdate();
            }

            // With an empty list nothing is selected, so OK keeps the disabled state set in the
            // designer and the user can only cancel.
            if (lvPackages.Items.Count > 0)
            {
                lvPackages.SelectedItems.Clear();
                // Selecting the first row raises SelectedIndexChanged, which enables OK.
                lvPackages.Items[0].Selected = true;
            }
        }

        #endregion Methods
        #region UI Events

        /// <summary>
        /// MultiSelect is off in the designer, so the count is expected to be 0 or 1; a higher
        /// count throws.
        /// </summary>
        private void lvPackages_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvPackages.SelectedItems.Count == 0)
            {
                btnOK.Enabled = false;
            }
            else if (lvPackages.SelectedItems.Count == 1)
            {
                btnOK.Enabled = true;
            }
            else if (lvPackages.SelectedItems.Count > 1)
            {
                throw new ApplicationException("ListView should not allow multi-select");
            }
        }

        private void lvPackages_DoubleClick(object sender, EventArgs e)
        {
            // The Enabled check keeps a double-click on empty space, with no row selected, from
            // accepting the dialog.
            if (btnOK.Enabled)
            {
                btnOK.PerformClick();
            }
        }

        /// <summary>
        /// The button's DialogResult is Cancel, so the closing handler leaves PackageAssignment
        /// unset.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion UI Events

        /// <summary>
        /// Runs for every close, but only an OK result reads the selection; OK is enabled only
        /// while one row is selected, so SelectedItems[0] exists.
        /// </summary>
        private void PackageSelectionDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                // The Tag holds the object stored by PopulatePackageListView; the cast succeeds
                // for PackageAssignment and its subclasses, and any other IPackageAssignment
                // yields null and the exception below.
                this.PackageAssignment = lvPackages.SelectedItems[0].Tag as Entities.PackageAssignment;

                if (this.PackageAssignment == null)
                {
                    throw new ApplicationException("ListViewItem.Tag should always be of type PackageAssignment");
                }
            }
        }
    }
}
