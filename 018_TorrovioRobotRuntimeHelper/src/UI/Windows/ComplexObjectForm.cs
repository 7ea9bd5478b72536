/*
 * Shows a dialog whose property grid edits the object held in a parameter model's Tag. The grid's
 * selected object is written back to Tag whenever the form closes.
 */
using System;
using global::System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.Integration;
using Torrovio.RobotRuntimeHelper.Models;
using Torrovio.RobotRuntimeHelper.UI.Controls;

namespace Torrovio.RobotRuntimeHelper.UI.Windows
{
    internal class ComplexObjectForm : System.Windows.Forms.Form
    {
        #region Fields

        private ParameterModel mParameterModel;
        private System.ComponentModel.IContainer components;
        private ElementHost gbParameterListHost;
        private GroupBoxExtended gbParameterList;
        private PropertyGrid pgComplexObject;

        #endregion

        #region Constructors

        public ComplexObjectForm(ParameterModel model)
        {
            mParameterModel = model;
            InitializeComponent();
            InitializePropertyDatatable();
            // Wired to FormClosing rather than to a button, so closing by any means stores the
            // grid's object. The grid edits the selected object directly, so closing does not
            // discard changes.
            FormClosing += Ok_Click;
        }

        /// <summary>
        /// Initializes the table and adds properties
        /// </summary>
        private void InitializePropertyDatatable()
        {
            // A model without a type leaves the grid with nothing selected.
            if (mParameterModel == null || mParameterModel.Type == null)
            {
                return;
            }

            pgComplexObject.SelectedObject = mParameterModel.Tag;
        }

        /// <summary>
        /// Saves the changes into the model
        /// </summary>
        private void Ok_Click(object sender, EventArgs e)
        {
            if (mParameterModel == null || mParameterModel.Type == null)
            {
                return;
            }

            mParameterModel.Tag = pgComplexObject.SelectedObject;
        }
        #endregion

        #region Designer

        /// <summary>
        /// Frees the designer component container only on explicit disposal, then lets the base
        /// form release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            pgComplexObject = new PropertyGrid();
            gbParameterListHost = new ElementHost();
            gbParameterList = new GroupBoxExtended();
            SuspendLayout();
            // 
            // pgComplexObject
            // 
            pgComplexObject.Dock = DockStyle.Fill;
            pgComplexObject.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            pgComplexObject.Location = new Point(0, 0);
            pgComplexObject.Name = "pgComplexObject";
            pgComplexObject.Size = new Size(322, 369);
            pgComplexObject.TabIndex = 19;
            // 
            // gbParameterListHost
            // 
            gbParameterListHost.Dock = DockStyle.Fill;
            gbParameterListHost.Location = new Point(0, 0);
            gbParameterListHost.Margin = new Padding(3, 2, 3, 2);
            gbParameterListHost.Name = "gbParameterListHost";
            gbParameterListHost.Size = new Size(322, 369);
            gbParameterListHost.TabIndex = 18;
            gbParameterListHost.Text = "gbParameterListHost";
            gbParameterListHost.Child = gbParameterList;
            // 
            // ComplexObjectForm
            // 
            AutoScaleDimensions = new SizeF(7F, 14F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(322, 369);
            Controls.Add(pgComplexObject);
            Controls.Add(gbParameterListHost);
            Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ComplexObjectForm";
            Text = "Properties";
            ResumeLayout(false);
        }

        #endregion
    }
}
