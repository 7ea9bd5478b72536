/*
 * Implements a modal dialog for editing an HTTP Authorization header value as one of four choices:
 * none, Basic with user name and password, Bearer token, or a free-form custom string. The
 * constructor parses an incoming value to choose the radio button and fill its text boxes, and
 * HeaderValue rebuilds the header string from whichever radio button is checked. The text boxes
 * are kept enabled only for the selected method: every CheckedChanged handler first disables all
 * of them through DisableAuthTextInputs, then enables its own.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RaltaRix.Controls.Design.RESTClient
{
    public class AuthorizationHeaderEditorForm : Form
    {
        /// <summary>
        /// Both prefixes include the trailing space, so StartsWith checks and concatenation need no
        /// separate separator.
        /// </summary>
        private const string BASIC_AUTH_PREFIX = "Basic ";
        private const string BEARER_AUTH_PREFIX = "Bearer ";

        private System.ComponentModel.IContainer components;

        private RadioButton rbAuthBasic;
        private RadioButton rbAuthBearer;
        private RadioButton rbAuthNone;
        private GroupBox gbAuthMethods;
        private Label lblBearerToken;
        private Label lblBasicPassword;
        private Label lblBasicUsername;
        private Label lblColon;
        private TextBox tbBearerToken;
        private TextBox tbBasicPassword;
        private TextBox tbBasicUsername;
        private Label lblCustomValue;
        private TextBox tbCustomeValue;
        private RadioButton rbAuthCustom;
        private Button btnOK;

        public AuthorizationHeaderEditorForm(string currentValue)
        {
            InitializeComponent();

            // Inputs are disabled before a radio button is checked, because checking one raises
            // its CheckedChanged handler, which then enables the matching boxes.
            DisableAuthTextInputs();

            if (String.IsNullOrEmpty(currentValue))
            {
                rbAuthNone.Checked = true;
            }
            else
            {
                string[] splitAuth = currentValue.Split(' ');
                // Only values with exactly one space are parsed as a scheme plus credentials;
                // "Bearer a b" has three parts and is shown unchanged as a custom value.
                if (splitAuth.Length != 2)
                {
                    rbAuthCustom.Checked = true;
                    tbCustomeValue.Text = currentValue;
                }
                else if (currentValue.StartsWith(BASIC_AUTH_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    rbAuthBasic.Checked = true;
                    ParseBasicAuth(currentValue, out string userName, out string password);
                    tbBasicUsername.Text = userName;
                    tbBasicPassword.Text = password;
                }
                else if (currentValue.StartsWith(BEARER_AUTH_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    rbAuthBearer.Checked = true;
                    ParseBearerAuth(currentValue, out string token);
                    tbBearerToken.Text = token;
                }
                else
                {
                    rbAuthCustom.Checked = true;
                    tbCustomeValue.Text = currentValue;
                }
            }
        }

        /// <summary>
        /// Read after the dialog closes; for Basic, user "a" and password "b" give UTF-8 bytes of
        /// "a:b", producing "Basic YTpi".
        /// </summary>
        public string HeaderValue
        {
            get
            {
                if (rbAuthNone.Checked) return String.Empty;

                if (rbAuthBasic.Checked)
                {
                    byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes((tbBasicUsername.Text ?? String.Empty) + ":" + (tbBasicPassword.Text ?? String.Empty));
                    return BASIC_AUTH_PREFIX + Convert.ToBase64String(plainTextBytes);
                }

                if (rbAuthBearer.Checked)
                {
                    return BEARER_AUTH_PREFIX + tbBearerToken.Text;
                }

                return tbCustomeValue.Text ?? String.Empty;
            }
        }

        private void DisableAuthTextInputs()
        {
            tbBasicUsername.Enabled = false;
            tbBasicPassword.Enabled = false;
            tbBearerToken.Enabled = false;
            tbCustomeValue.Enabled = false;
        }

        /// <summary>
        /// Decodes the Base64 part after the space and splits it at the first colon only, so
        /// "u:p:q" yields user "u" and password "p:q". Any failure, such as invalid Base64, resets
        /// both outputs to empty.
        /// </summary>
        private void ParseBasicAuth(string headerValue, out string username, out string password)
        {
            username = String.Empty;
            password = String.Empty;
            try
            {
                string[] splitAuth = headerValue.Split(' ');
                string base64string = splitAuth[1];
                byte[] buffer = Convert.FromBase64String(base64string);
                string decodedString = System.Text.Encoding.UTF8.GetString(buffer);
                splitAuth = decodedString.Split(':');
                if (splitAuth.Length == 0) return;

                // With no colon, the whole decoded text is treated as the user name and the
                // password stays empty.
                if (splitAuth.Length == 1)
                {
                    username = decodedString;
                    return;
                }

                splitAuth = decodedString.Split(new char[] { ':' }, 2);
                username = splitAuth[0];
                password = splitAuth[1];
                return;
            }
            catch
            {
                username = String.Empty;
                password = String.Empty;
            }
        }

        /// <summary>
        /// The constructor only calls this when the value splits into exactly two space-separated
        /// parts, so index 1 exists.
        /// </summary>
        private void ParseBearerAuth(string headerValue, out string token)
        {
            token = String.Empty;
            string[] splitAuth = headerValue.Split(new char[] { ' ' }, 2);
            token = splitAuth[1];
        }

        /// <summary>
        /// The button is both AcceptButton and CancelButton, so Enter and Escape also close the
        /// dialog through this handler.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// CheckedChanged also fires on the button being unchecked; the guard ignores that event so
        /// only the newly selected method resets the inputs.
        /// </summary>
        private void rbAuthBasic_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb?.Checked != true) return;

            DisableAuthTextInputs();
            tbBasicUsername.Enabled = true;
            tbBasicPassword.Enabled = true;
        }

        private void rbAuthBearer_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb?.Checked != true) return;

            DisableAuthTextInputs();
            tbBearerToken.Enabled = true;
        }

        private void rbAuthCustom_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb?.Checked != true) return;

            DisableAuthTextInputs();
            tbCustomeValue.Enabled = true;
        }

        /// <summary>
        /// Selecting None leaves every text box disabled, and HeaderValue then returns an empty
        /// string regardless of their contents.
        /// </summary>
        private void rbAuthNone_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb?.Checked != true) return;

            DisableAuthTextInputs();
        }

        /// <summary>
        /// Releases the components container when disposing, then lets the base Form release its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires each radio button's CheckedChanged event, so
        /// it must run before the constructor touches any control.
        /// </summary>
        private void InitializeComponent()
        {
            this.rbAuthBasic = new System.Windows.Forms.RadioButton();
            this.rbAuthBearer = new System.Windows.Forms.RadioButton();
            this.rbAuthNone = new System.Windows.Forms.RadioButton();
            this.gbAuthMethods = new System.Windows.Forms.GroupBox();
            this.lblCustomValue = new System.Windows.Forms.Label();
            this.tbCustomeValue = new System.Windows.Forms.TextBox();
            this.rbAuthCustom = new System.Windows.Forms.RadioButton();
            this.lblBearerToken = new System.Windows.Forms.Label();
            this.lblBasicPassword = new System.Windows.Forms.Label();
            this.lblBasicUsername = new System.Windows.Forms.Label();
            this.lblColon = new System.Windows.Forms.Label();
            this.tbBearerToken = new System.Windows.Forms.TextBox();
            this.tbBasicPassword = new System.Windows.Forms.TextBox();
            this.tbBasicUsername = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.gbAuthMethods.SuspendLayout();
            this.SuspendLayout();

            this.rbAuthBasic.AutoSize = true;
            this.rbAuthBasic.Location = new System.Drawing.Point(10, 30);
            this.rbAuthBasic.Name = "rbAuthBasic";
            this.rbAuthBasic.Size = new System.Drawing.Size(51, 17);
            this.rbAuthBasic.TabIndex = 0;
            this.rbAuthBasic.TabStop = true;
            this.rbAuthBasic.Text = "Basic";
            this.rbAuthBasic.UseVisualStyleBackColor = true;
            this.rbAuthBasic.CheckedChanged += new System.EventHandler(this.rbAuthBasic_CheckedChanged);

            this.rbAuthBearer.AutoSize = true;
            this.rbAuthBearer.Location = new System.Drawing.Point(10, 85);
            this.rbAuthBearer.Name = "rbAuthBearer";
            this.rbAuthBearer.Size = new System.Drawing.Size(56, 17);
            this.rbAuthBearer.TabIndex = 3;
            this.rbAuthBearer.TabStop = true;
            this.rbAuthBearer.Text = "Bearer";
            this.rbAuthBearer.UseVisualStyleBackColor = true;
            this.rbAuthBearer.CheckedChanged += new System.EventHandler(this.rbAuthBearer_CheckedChanged);

            this.rbAuthNone.AutoSize = true;
            this.rbAuthNone.Location = new System.Drawing.Point(10, 195);
            this.rbAuthNone.Name = "rbAuthNone";
            this.rbAuthNone.Size = new System.Drawing.Size(51, 17);
            this.rbAuthNone.TabIndex = 7;
            this.rbAuthNone.Text = "None";
            this.rbAuthNone.UseVisualStyleBackColor = true;
            this.rbAuthNone.CheckedChanged += new System.EventHandler(this.rbAuthNone_CheckedChanged);

            this.gbAuthMethods.Controls.Add(this.lblCustomValue);
            this.gbAuthMethods.Controls.Add(this.tbCustomeValue);
            this.gbAuthMethods.Controls.Add(this.rbAuthCustom);
            this.gbAuthMethods.Controls.Add(this.lblBearerToken);
            this.gbAuthMethods.Controls.Add(this.lblBasicPassword);
            this.gbAuthMethods.Controls.Add(this.lblBasicUsername);
            this.gbAuthMethods.Controls.Add(this.lblColon);
            this.gbAuthMethods.Controls.Add(this.tbBearerToken);
            this.gbAuthMethods.Controls.Add(this.tbBasicPassword);
            this.gbAuthMethods.Controls.Add(this.tbBasicUsername);
            this.gbAuthMethods.Controls.Add(this.rbAuthBearer);
            this.gbAuthMethods.Controls.Add(this.rbAuthNone);
            this.gbAuthMethods.Controls.Add(this.rbAuthBasic);
            this.gbAuthMethods.Location = new System.Drawing.Point(12, 12);
            this.gbAuthMethods.Name = "gbAuthMethods";
            this.gbAuthMethods.Size = new System.Drawing.Size(427, 231);
            this.gbAuthMethods.TabIndex = 4;
            this.gbAuthMethods.TabStop = false;
            this.gbAuthMethods.Text = "Authentication Methods";

            this.lblCustomValue.AutoSize = true;
            this.lblCustomValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCustomValue.Location = new System.Drawing.Point(87, 142);
            this.lblCustomValue.Name = "lblCustomValue";
            this.lblCustomValue.Size = new System.Drawing.Size(34, 13);
            this.lblCustomValue.TabIndex = 13;
            this.lblCustomValue.Text = "Value";

            this.tbCustomeValue.Location = new System.Drawing.Point(90, 158);
            this.tbCustomeValue.Name = "tbCustomeValue";
            this.tbCustomeValue.Size = new System.Drawing.Size(300, 20);
            this.tbCustomeValue.TabIndex = 6;

            this.rbAuthCustom.AutoSize = true;
            this.rbAuthCustom.Location = new System.Drawing.Point(10, 140);
            this.rbAuthCustom.Name = "rbAuthCustom";
            this.rbAuthCustom.Size = new System.Drawing.Size(60, 17);
            this.rbAuthCustom.TabIndex = 5;
            this.rbAuthCustom.TabStop = true;
            this.rbAuthCustom.Text = "Custom";
            this.rbAuthCustom.UseVisualStyleBackColor = true;
            this.rbAuthCustom.CheckedChanged += new System.EventHandler(this.rbAuthCustom_CheckedChanged);
            
            this.lblBearerToken.AutoSize = true;
            this.lblBearerToken.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBearerToken.Location = new System.Drawing.Point(87, 87);
            this.lblBearerToken.Name = "lblBearerToken";
            this.lblBearerToken.Size = new System.Drawing.Size(38, 13);
            this.lblBearerToken.TabIndex = 10;
            this.lblBearerToken.Text = "Token";

            this.lblBasicPassword.AutoSize = true;
            this.lblBasicPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBasicPassword.Location = new System.Drawing.Point(250, 32);
            this.lblBasicPassword.Name = "lblBasicPassword";
            this.lblBasicPassword.Size = new System.Drawing.Size(53, 13);
            this.lblBasicPassword.TabIndex = 9;
            this.lblBasicPassword.Text = "Password";

            this.lblBasicUsername.AutoSize = true;
            this.lblBasicUsername.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBasicUsername.Location = new System.Drawing.Point(87, 32);
            this.lblBasicUsername.Name = "lblBasicUsername";
            this.lblBasicUsername.Size = new System.Drawing.Size(60, 13);
            this.lblBasicUsername.TabIndex = 8;
            this.lblBasicUsername.Text = "User Name";

            this.lblColon.AutoSize = true;
            this.lblColon.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblColon.Location = new System.Drawing.Point(236, 52);
            this.lblColon.Name = "lblColon";
            this.lblColon.Size = new System.Drawing.Size(11, 13);
            this.lblColon.TabIndex = 7;
            this.lblColon.Text = ":";

            this.tbBearerToken.Location = new System.Drawing.Point(90, 103);
            this.tbBearerToken.Name = "tbBearerToken";
            this.tbBearerToken.Size = new System.Drawing.Size(300, 20);
            this.tbBearerToken.TabIndex = 4;

            this.tbBasicPassword.Location = new System.Drawing.Point(253, 49);
            this.tbBasicPassword.Name = "tbBasicPassword";
            this.tbBasicPassword.Size = new System.Drawing.Size(140, 20);
            this.tbBasicPassword.TabIndex = 2;
            this.tbBasicPassword.UseSystemPasswordChar = true;

            this.tbBasicUsername.Location = new System.Drawing.Point(90, 49);
            this.tbBasicUsername.Name = "tbBasicUsername";
            this.tbBasicUsername.Size = new System.Drawing.Size(140, 20);
            this.tbBasicUsername.TabIndex = 1;

            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOK.Location = new System.Drawing.Point(364, 258);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);

            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(461, 293);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gbAuthMethods);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuthorizationHeaderEditorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Authorization Header Editor";
            this.gbAuthMethods.ResumeLayout(false);
            this.gbAuthMethods.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
