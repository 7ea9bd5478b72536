/*
 * A WinForms dialog that edits the ordered list of output parameter keys held by a RestClientBase.
 * The constructor copies the client's OutputParameters keys into a BindingList that feeds the list
 * box, and the Add, Remove, Up, Down and Clear buttons change only that working list. OK writes it
 * back: it clears OutputParameters, adds one parameter per key, then calls RefreshDynamicMembers.
 * Cancel never writes the list back. Validate sends the request on a separate thread, shows the
 * status and body, and appends the top-level property names of a JSON-object body to the list,
 * routing every control update through Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace RaltaRix.Controls.Design.RESTClient
{
    public class OutputParameterEditorForm : Form
    {
        #region Constants
        /// <summary>
        /// Code points converted to one-character captions for the Up and Down buttons in the
        /// constructor, replacing the designer's "Up" and "Down" text.
        /// </summary>
        private const int UNICODE_UP_ARROR = 0x2191;
        private const int UNICODE_DOWN_ARROR = 0x2193;
        #endregion

        #region Private m_Fields... 
        private readonly RestClientBase mRestApi;
        /// <summary>
        /// Working copy of the keys and the list box's data source, so edits made through it appear
        /// in the list box; neither Add nor Validate checks for existing keys, so duplicates can
        /// occur.
        /// </summary>
        private readonly BindingList<string> mOutputList;
        #endregion

        #region Designer Fields...
        private IContainer components;
        private GroupBox gbServerDetails;
        private Label lblServerUrl;
        private Label lblHttpMethod;
        private ComboBox cbHttpMethod;
        private GroupBox gbOutputDetails;
        private TextBox tbRawOutput;
        private Label lblRawOutput;
        private ListBox lbOutputParams;
        private Label lblOutputList;
        private Button btnValidate;
        private Button btnOK;
        private Button btnRemove;
        private Button btnAdd;
        private TextBox tbNewParam;
        private Button btnDown;
        private Button btnUp;
        private RadioButton rbUseRawInput;
        private RadioButton rbUseInputParams;
        private TextBox tbRawInput;
        private Label lblInputMethod;
        private Button btnCancel;
        private Button btnClear;
        private TextBox tbServerUri;
        #endregion

        #region (De)Constructors...

        public OutputParameterEditorForm(RestClientBase rest)
        {
            mRestApi = rest;
            mOutputList = new BindingList<string>();
            // Must run before the lines below, which use controls this call creates.
            InitializeComponent();
            btnUp.Text = Convert.ToChar(UNICODE_UP_ARROR).ToString();
            btnDown.Text = Convert.ToChar(UNICODE_DOWN_ARROR).ToString();

            cbHttpMethod.DataSource = Enum.GetValues(typeof(RestClientBase.SupportedHttpMethods));
            // Set after DataSource so the enum values are already items the selection can match.
            cbHttpMethod.SelectedItem = mRestApi.HttpMethod;
            tbServerUri.Text = mRestApi.ServerUriFull;

            lbOutputParams.DataSource = mOutputList;

            // Runs after binding, so each added key raises a change the list box picks up.
            LoadOutputParams();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Private helper methods...
        private void LoadOutputParams()
        {
            foreach (var param in mRestApi.OutputParameters)
            {
                mOutputList.Add(param.Key);
            }
        }

        private void SaveOutputParams()
        {
            // Rebuilt from scratch so removals and reordering in the dialog carry over; each new
            // parameter gets only its Key, so other values on the old parameters are not kept.
            mRestApi.OutputParameters.Clear();

            foreach (var key in mOutputList)
            {
                mRestApi.OutputParameters.Add(new RestClientBase.RESTClientParameter { Key = key });
            }
            mRestApi.RefreshDynamicMembers();
        }
        #endregion

        #region UI Event Handlers
        private void btnValidate_Click(object sender, EventArgs e) //Threaded
        {
            // The request and the blocking .Result run off the UI thread so the dialog stays
            // responsive; a new Thread is foreground by default.
            Thread thread = new Thread(ValidateOutput);
            thread.Start();
        }

        private void ValidateOutput()
        {
            try
            {
                string url = string.Empty;
                // Invoke is synchronous, so url holds the text box value before the request line
                // reads it.
                Invoke(new MethodInvoker(() =>
                                                {
                                                    btnValidate.Enabled = false;
                                                    tbRawOutput.Text = string.Empty;
                                                    url = tbServerUri.Text;
                                                }));
                var response = rbUseInputParams.Checked ? mRestApi.ExecuteWithParameters(url) : mRestApi.Execute(url, tbRawInput.Text );
                // .Result blocks this worker thread until the whole body has been read.
                var responseBody = response.Content.ReadAsStringAsync().Result;

                Invoke(new MethodInvoker(() => tbRawOutput.Text = $"Status Code: '{response.StatusCode}', Body:'{responseBody}'"));

                //Populate Output Parameters
                try
                {
                   
                    // Throws when the body is not a JSON object (an array or plain text, for
                    // example); the empty catch below ignores that, and the raw output stays
                    // shown. A body {"id":1,"name":"x"} adds "id" and "name"; nested names are not
                    // added.
                    var json = JObject.Parse(responseBody);
                    IList<string> propList = json.Properties().Select(p => p.Name).ToList();

                    // Names are appended, not replaced, so running Validate twice adds the same
                    // names again.
                    Invoke(new MethodInvoker(() =>
                                                    {
                                                        foreach (var outputParam in propList)
                                                        {
                                                            mOutputList.Add(outputParam);
                                                        }
                                                    }));
                }
                catch 
                {
                    //Do nothing
                }

               
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message, e.GetType().Name);
            }
            finally
            {
                // Runs whether the call succeeded or threw, so the Validate button is always
                // re-enabled while the form is still open.
                try
                {
                Invoke(new MethodInvoker(() =>
                                                {
                                                    btnValidate.Enabled = true;

                                                    // Setting the data source to null and back makes the
                                                    // list box rebind and redraw the whole list.
                                                    lbOutputParams.DataSource = null;
                                                    lbOutputParams.DataSource = mOutputList;
                                                }));
                }
                catch (ObjectDisposedException)
                {
                    // The form was closed while the request was pending.
                }
                catch (InvalidOperationException)
                {
                    // The form's handle is gone; nothing left to update.
                }
            }
            
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            SaveOutputParams();
            Close();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Blank or whitespace-only text is ignored; other text is added as typed and the text
            // box keeps its contents.
            if (string.IsNullOrWhiteSpace(tbNewParam.Text)) return;
            mOutputList.Add(tbNewParam.Text);
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            if (lbOutputParams.SelectedIndex < 0) return;
            mOutputList.RemoveAt(lbOutputParams.SelectedIndex);
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            // Index 0 cannot move up. With selection 2, the item at 2 swaps with the one at 1 and
            // the selection moves to 1 so it follows the item.
            if (lbOutputParams.SelectedIndex <= 0) return;

            var item = mOutputList[lbOutputParams.SelectedIndex];
            mOutputList[lbOutputParams.SelectedIndex] = mOutputList[lbOutputParams.SelectedIndex - 1];
            mOutputList[lbOutputParams.SelectedIndex - 1] = item;
            lbOutputParams.SelectedIndex -= 1;
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            // The last index (Count - 1) cannot move down; with 3 items and selection 2 nothing
            // happens.
            if (lbOutputParams.SelectedIndex < 0 || lbOutputParams.SelectedIndex >= (mOutputList.Count - 1)) return;

            var item = mOutputList[lbOutputParams.SelectedIndex];
            mOutputList[lbOutputParams.SelectedIndex] = mOutputList[lbOutputParams.SelectedIndex + 1];
            mOutputList[lbOutputParams.SelectedIndex + 1] = item;
            lbOutputParams.SelectedIndex += 1;
        }

        /// <summary>
        /// Both radio buttons share this handler; the raw input box is enabled only when Raw Input
        /// is chosen.
        /// </summary>
        private void rbInputMethods_CheckedChanged(object sender, EventArgs e)
        {
            if(rbUseInputParams.Checked)
            {
                tbRawInput.Enabled = false;
                return;
            }

            if(rbUseRawInput.Checked)
            {
                tbRawInput.Enabled = true;
            }
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            // Clears only the working list and the output text; the client keeps its parameters
            // unless OK is pressed.
            mOutputList.Clear();
            tbRawOutput.Text = string.Empty;
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// tbRawInput starts disabled to match rbUseInputParams being checked by default. btnCancel
        /// closes the dialog through its DialogResult and has no click handler. AcceptButton makes
        /// Enter press OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbServerDetails = new GroupBox();
            this.tbServerUri = new TextBox();
            this.rbUseRawInput = new RadioButton();
            this.rbUseInputParams = new RadioButton();
            this.tbRawInput = new TextBox();
            this.lblInputMethod = new Label();
            this.cbHttpMethod = new ComboBox();
            this.lblHttpMethod = new Label();
            this.lblServerUrl = new Label();
            this.gbOutputDetails = new GroupBox();
            this.btnClear = new Button();
            this.btnDown = new Button();
            this.btnValidate = new Button();
            this.btnUp = new Button();
            this.btnRemove = new Button();
            this.btnAdd = new Button();
            this.tbNewParam = new TextBox();
            this.tbRawOutput = new TextBox();
            this.lblRawOutput = new Label();
            this.lbOutputParams = new ListBox();
            this.lblOutputList = new Label();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.gbServerDetails.SuspendLayout();
            this.gbOutputDetails.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbServerDetails
            // 
            this.gbServerDetails.Controls.Add(this.tbServerUri);
            this.gbServerDetails.Controls.Add(this.rbUseRawInput);
            this.gbServerDetails.Controls.Add(this.rbUseInputParams);
            this.gbServerDetails.Controls.Add(this.tbRawInput);
            this.gbServerDetails.Controls.Add(this.lblInputMethod);
            this.gbServerDetails.Controls.Add(this.cbHttpMethod);
            this.gbServerDetails.Controls.Add(this.lblHttpMethod);
            this.gbServerDetails.Controls.Add(this.lblServerUrl);
            this.gbServerDetails.Location = new System.Drawing.Point(12, 12);
            this.gbServerDetails.Name = "gbServerDetails";
            this.gbServerDetails.Size = new System.Drawing.Size(499, 214);
            this.gbServerDetails.TabIndex = 0;
            this.gbServerDetails.TabStop = false;
            this.gbServerDetails.Text = "Server Details";
            // 
            // tbServerUri
            // 
            this.tbServerUri.Location = new System.Drawing.Point(132, 27);
            this.tbServerUri.Name = "tbServerUri";
            this.tbServerUri.Size = new System.Drawing.Size(361, 20);
            this.tbServerUri.TabIndex = 17;
            // 
            // rbUseRawInput
            // 
            this.rbUseRawInput.AutoSize = true;
            this.rbUseRawInput.Location = new System.Drawing.Point(262, 90);
            this.rbUseRawInput.Name = "rbUseRawInput";
            this.rbUseRawInput.Size = new System.Drawing.Size(74, 17);
            this.rbUseRawInput.TabIndex = 16;
            this.rbUseRawInput.Text = "Raw Input";
            this.rbUseRawInput.UseVisualStyleBackColor = true;
            this.rbUseRawInput.CheckedChanged += new EventHandler(this.rbInputMethods_CheckedChanged);
            // 
            // rbUseInputParams
            // 
            this.rbUseInputParams.AutoSize = true;
            this.rbUseInputParams.Checked = true;
            this.rbUseInputParams.Location = new System.Drawing.Point(132, 90);
            this.rbUseInputParams.Name = "rbUseInputParams";
            this.rbUseInputParams.Size = new System.Drawing.Size(105, 17);
            this.rbUseInputParams.TabIndex = 15;
            this.rbUseInputParams.TabStop = true;
            this.rbUseInputParams.Text = "Input Parameters";
            this.rbUseInputParams.UseVisualStyleBackColor = true;
            this.rbUseInputParams.CheckedChanged += new EventHandler(this.rbInputMethods_CheckedChanged);
            // 
            // tbRawInput
            // 
            this.tbRawInput.Enabled = false;
            this.tbRawInput.Location = new System.Drawing.Point(132, 113);
            this.tbRawInput.Multiline = true;
            this.tbRawInput.Name = "tbRawInput";
            this.tbRawInput.ScrollBars = ScrollBars.Both;
            this.tbRawInput.Size = new System.Drawing.Size(361, 90);
            this.tbRawInput.TabIndex = 15;
            // 
            // lblInputMethod
            // 
            this.lblInputMethod.AutoSize = true;
            this.lblInputMethod.Location = new System.Drawing.Point(5, 90);
            this.lblInputMethod.Name = "lblInputMethod";
            this.lblInputMethod.Size = new System.Drawing.Size(73, 13);
            this.lblInputMethod.TabIndex = 7;
            this.lblInputMethod.Text = "Input Method:";
            // 
            // cbHttpMethod
            // 
            this.cbHttpMethod.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbHttpMethod.FormattingEnabled = true;
            this.cbHttpMethod.Location = new System.Drawing.Point(132, 57);
            this.cbHttpMethod.Name = "cbHttpMethod";
            this.cbHttpMethod.Size = new System.Drawing.Size(361, 21);
            this.cbHttpMethod.TabIndex = 5;
            // 
            // lblHttpMethod
            // 
            this.lblHttpMethod.AutoSize = true;
            this.lblHttpMethod.Location = new System.Drawing.Point(5, 60);
            this.lblHttpMethod.Name = "lblHttpMethod";
            this.lblHttpMethod.Size = new System.Drawing.Size(78, 13);
            this.lblHttpMethod.TabIndex = 4;
            this.lblHttpMethod.Text = "HTTP Method:";
            // 
            // lblServerUrl
            // 
            this.lblServerUrl.AutoSize = true;
            this.lblServerUrl.Location = new System.Drawing.Point(5, 30);
            this.lblServerUrl.Name = "lblServerUrl";
            this.lblServerUrl.Size = new System.Drawing.Size(63, 13);
            this.lblServerUrl.TabIndex = 0;
            this.lblServerUrl.Text = "Server URI:";
            // 
            // gbOutputDetails
            // 
            this.gbOutputDetails.Controls.Add(this.btnClear);
            this.gbOutputDetails.Controls.Add(this.btnDown);
            this.gbOutputDetails.Controls.Add(this.btnValidate);
            this.gbOutputDetails.Controls.Add(this.btnUp);
            this.gbOutputDetails.Controls.Add(this.btnRemove);
            this.gbOutputDetails.Controls.Add(this.btnAdd);
            this.gbOutputDetails.Controls.Add(this.tbNewParam);
            this.gbOutputDetails.Controls.Add(this.tbRawOutput);
            this.gbOutputDetails.Controls.Add(this.lblRawOutput);
            this.gbOutputDetails.Controls.Add(this.lbOutputParams);
            this.gbOutputDetails.Controls.Add(this.lblOutputList);
            this.gbOutputDetails.Location = new System.Drawing.Point(12, 232);
            this.gbOutputDetails.Name = "gbOutputDetails";
            this.gbOutputDetails.Size = new System.Drawing.Size(499, 314);
            this.gbOutputDetails.TabIndex = 8;
            this.gbOutputDetails.TabStop = false;
            this.gbOutputDetails.Text = "Output Details";
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(374, 143);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(119, 23);
            this.btnClear.TabIndex = 15;
            this.btnClear.Text = "Clear";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new EventHandler(this.btnClear_Click);
            // 
            // btnDown
            // 
            this.btnDown.Location = new System.Drawing.Point(438, 114);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(55, 23);
            this.btnDown.TabIndex = 14;
            this.btnDown.Text = "Down";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new EventHandler(this.btnDown_Click);
            // 
            // btnValidate
            // 
            this.btnValidate.Location = new System.Drawing.Point(374, 172);
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.Size = new System.Drawing.Size(119, 23);
            this.btnValidate.TabIndex = 9;
            this.btnValidate.Text = "Validate";
            this.btnValidate.UseVisualStyleBackColor = true;
            this.btnValidate.Click += new EventHandler(this.btnValidate_Click);
            // 
            // btnUp
            // 
            this.btnUp.Location = new System.Drawing.Point(374, 114);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(55, 23);
            this.btnUp.TabIndex = 13;
            this.btnUp.Text = "Up";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new EventHandler(this.btnUp_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(374, 85);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(119, 23);
            this.btnRemove.TabIndex = 12;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(374, 56);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(119, 23);
            this.btnAdd.TabIndex = 11;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
            // 
            // tbNewParam
            // 
            this.tbNewParam.Location = new System.Drawing.Point(374, 30);
            this.tbNewParam.Name = "tbNewParam";
            this.tbNewParam.Size = new System.Drawing.Size(119, 20);
            this.tbNewParam.TabIndex = 6;
            // 
            // tbRawOutput
            // 
            this.tbRawOutput.Location = new System.Drawing.Point(132, 210);
            this.tbRawOutput.Multiline = true;
            this.tbRawOutput.Name = "tbRawOutput";
            this.tbRawOutput.ReadOnly = true;
            this.tbRawOutput.ScrollBars = ScrollBars.Both;
            this.tbRawOutput.Size = new System.Drawing.Size(361, 90);
            this.tbRawOutput.TabIndex = 8;
            // 
            // lblRawOutput
            // 
            this.lblRawOutput.AutoSize = true;
            this.lblRawOutput.Location = new System.Drawing.Point(5, 210);
            this.lblRawOutput.Name = "lblRawOutput";
            this.lblRawOutput.Size = new System.Drawing.Size(67, 13);
            this.lblRawOutput.TabIndex = 10;
            this.lblRawOutput.Text = "Raw Output:";
            // 
            // lbOutputParams
            // 
            this.lbOutputParams.FormattingEnabled = true;
            this.lbOutputParams.Location = new System.Drawing.Point(132, 30);
            this.lbOutputParams.Name = "lbOutputParams";
            this.lbOutputParams.Size = new System.Drawing.Size(236, 160);
            this.lbOutputParams.TabIndex = 9;
            // 
            // lblOutputList
            // 
            this.lblOutputList.AutoSize = true;
            this.lblOutputList.Location = new System.Drawing.Point(5, 30);
            this.lblOutputList.Name = "lblOutputList";
            this.lblOutputList.Size = new System.Drawing.Size(98, 13);
            this.lblOutputList.TabIndex = 2;
            this.lblOutputList.Text = "Output Parameters:";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(359, 552);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(70, 23);
            this.btnOK.TabIndex = 10;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(435, 552);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(70, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // OutputParameterEditorForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(523, 588);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gbOutputDetails);
            this.Controls.Add(this.gbServerDetails);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OutputParameterEditorForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Output Parameter Editor";
            this.gbServerDetails.ResumeLayout(false);
            this.gbServerDetails.PerformLayout();
            this.gbOutputDetails.ResumeLayout(false);
            this.gbOutputDetails.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }

}
