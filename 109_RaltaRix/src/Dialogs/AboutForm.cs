#region Using Directives

using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Xml;


#endregion Using Directives

namespace RaltaRix.Dialogs
{
    /// <summary>
    /// Displays the company name and version number for a given component.
    /// </summary>
    public class AboutForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label lblRaltaRix;
        private System.Windows.Forms.Label lblVersion;
        private System.ComponentModel.IContainer components;
        private AboutScrollControl sbxAbout;
        private System.Windows.Forms.Button btnCredits;
        private const string RESOURCE_NAME = @"About.xml";
        private const string TEAM_PATH = @"/About/Teams/Team";
        private const string MEMBER_PATH = @"Member";
        private const string NAME_ATTRIB = @"name";
        private System.Windows.Forms.TextBox tbxCopyright;

        public AboutForm()
        {
            InitializeComponent();
            this.Icon = BrandingResourceManager.GetProductIcon(); 
            this.Text = string.Format(this.Text, BrandingResourceManager.GetRuntimeName()); 
            lblRaltaRix.Text = BrandingResourceManager.GetRuntimeName();
            lblVersion.Text = String.Format(lblVersion.Text, GetVersionInformation());
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.btnOK = new System.Windows.Forms.Button();
            this.lblRaltaRix = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.btnCredits = new System.Windows.Forms.Button();
            this.tbxCopyright = new System.Windows.Forms.TextBox();
            this.sbxAbout = new RaltaRix.Dialogs.AboutScrollControl();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnOK.Location = new System.Drawing.Point(252, 284);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "&OK";
            // 
            // lblRaltaRix
            // 
            this.lblRaltaRix.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblRaltaRix.Location = new System.Drawing.Point(0, 10);
            this.lblRaltaRix.Name = "lblRaltaRix";
            this.lblRaltaRix.Size = new System.Drawing.Size(339, 23);
            this.lblRaltaRix.TabIndex = 2;
            this.lblRaltaRix.Text = "?";
            this.lblRaltaRix.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblVersion
            // 
            this.lblVersion.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblVersion.Location = new System.Drawing.Point(0, 30);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(339, 23);
            this.lblVersion.TabIndex = 5;
            this.lblVersion.Text = "Version: {0}";
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnCredits
            // 
            this.btnCredits.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCredits.Location = new System.Drawing.Point(171, 284);
            this.btnCredits.Name = "btnCredits";
            this.btnCredits.Size = new System.Drawing.Size(75, 23);
            this.btnCredits.TabIndex = 9;
            this.btnCredits.Text = "&Credits";
            this.btnCredits.UseVisualStyleBackColor = true;
            this.btnCredits.Visible = false;
            this.btnCredits.Click += new System.EventHandler(this.btnCredits_Click);
            // 
            // tbxCopyright
            // 
            this.tbxCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxCopyright.BackColor = System.Drawing.Color.White;
            this.tbxCopyright.HideSelection = false;
            this.tbxCopyright.Location = new System.Drawing.Point(0, 56);
            this.tbxCopyright.Multiline = true;
            this.tbxCopyright.Name = "tbxCopyright";
            this.tbxCopyright.ReadOnly = true;
            this.tbxCopyright.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbxCopyright.Size = new System.Drawing.Size(339, 216);
            this.tbxCopyright.TabIndex = 7;
            this.tbxCopyright.Text = resources.GetString("tbxCopyright.Text");
            this.tbxCopyright.WordWrap = false;
            // 
            // sbxAbout
            // 
            this.sbxAbout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sbxAbout.Location = new System.Drawing.Point(0, 0);
            this.sbxAbout.Margin = new System.Windows.Forms.Padding(4);
            this.sbxAbout.Name = "sbxAbout";
            this.sbxAbout.ScrollingStep = 2;
            this.sbxAbout.Size = new System.Drawing.Size(339, 318);
            this.sbxAbout.TabIndex = 1;
            this.sbxAbout.TabStop = false;
            this.sbxAbout.Visible = false;
            this.sbxAbout.XMargin = 2;
            this.sbxAbout.YMargin = 2;
            this.sbxAbout.YOffset = 0;
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(339, 318);
            this.Controls.Add(this.tbxCopyright);
            this.Controls.Add(this.btnCredits);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblRaltaRix);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.sbxAbout);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About {0}";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.AboutForm_KeyUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Windows Form Designer generated code

        #region Private Methods
        /// <summary>
        /// Application.ProductVersion comes from the product version attributes of the assembly
        /// that started the application.
        /// </summary>
        private string GetVersionInformation()
        {
            return Application.ProductVersion;
        }
        #endregion Private Methods

        /// <summary>
        /// KeyPreview is set, so the form sees keys before the focused control does; keys other
        /// than Escape pass through unchanged.
        /// </summary>
        private void AboutForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                if (sbxAbout.IsScrolling)
                {
                    sbxAbout.Visible = false;
                    sbxAbout.SendToBack();
                }
                else
                {
                    this.Close();
                }
                // Marking the key handled and suppressed keeps it from reaching any other handler.
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
        }

        /// <summary>
        /// Returns false after showing a warning when the resource is missing, so the caller leaves
        /// the scroller hidden; otherwise reads Team elements under /About/Teams, each with a name
        /// attribute and Member children.
        /// </summary>
        private bool InitializeCredits()
        {
            // Uses the runtime type, so a derived form looks in its own namespace and assembly,
            // for example "RaltaRix.Dialogs.About.xml" here.
            string resourceName = this.GetType().Namespace + '.' + RESOURCE_NAME;
            System.IO.Stream resource = this.GetType().Assembly.GetManifestResourceStream(resourceName);

            if (resource == null)
            {
                MessageBox.Show(String.Format("About resource '{0}' information is not found.", resourceName), "Information", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;
            }

            XmlDocument document = new XmlDocument();
            document.Load(resource);

            // The whole rebuild sits between BeginUpdate and EndUpdate, and the finally block ends
            // the update even if adding a line throws.
            sbxAbout.BeginUpdate();
            try
            {
                // Clearing first stops a second Credits click from appending the same lines again.
                sbxAbout.DisplayItems.Clear();

                Brush bkTeam = Brushes.DarkOrange;
                Brush bkNormal = Brushes.Black;
                Font teamFont = new Font(this.Font, FontStyle.Bold);

                // The first line reuses the version label text, which was already formatted in the
                // constructor; headings pass 10 as the last argument and members pass 7.
                sbxAbout.AddDisplayText(lblVersion.Text, new Font(this.Font, FontStyle.Bold), bkNormal, HorizontalAlignment.Center, 10);

                XmlNodeList teams = document.SelectNodes(TEAM_PATH);

                if (teams != null)
                {
                    foreach (XmlNode team in teams)
                    {
                        XmlAttribute text = (XmlAttribute)team.Attributes[NAME_ATTRIB];
                        string name;

                        if (text != null)
                        {
                            name = text.Value;
                        }
                        else
                        {
                            // A team without a name attribute still gets an empty heading line,
                            // while a member without a name is skipped below.
                            name = string.Empty;
                        }

                        sbxAbout.AddDisplayText(name, teamFont, bkTeam, HorizontalAlignment.Center, 10);

                        XmlNodeList members = team.SelectNodes(MEMBER_PATH);

                        if (members != null)
                        {
                            foreach (XmlNode member in members)
                            {
                                text = (XmlAttribute)member.Attributes[NAME_ATTRIB];

                                if (text != null && !string.IsNullOrEmpty(text.Value))
                                {
                                    sbxAbout.AddDisplayText(text.Value, this.Font, bkNormal, HorizontalAlignment.Center, 7);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                sbxAbout.EndUpdate();
            }
            return true;
        }

        /// <summary>
        /// The scroller fills the client area, so BringToFront places it over every other control
        /// once the credits have loaded.
        /// </summary>
        private void btnCredits_Click(object sender, System.EventArgs e)
        {
            if (!InitializeCredits()) return;
            sbxAbout.Visible = true;
            sbxAbout.BringToFront();
        }
    }
}
