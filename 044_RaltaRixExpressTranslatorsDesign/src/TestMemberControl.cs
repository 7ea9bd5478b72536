using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Torrovio.Remoting.ExpressTranslators;
using RaltaRix.ComponentModel;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.ExpressTranslators.Design
{
    /// <summary>
    /// Answers whether a member may be tested now; message says why not.
    /// </summary>
    public delegate bool VerifyCanTestCallback(out string message);

    /// <summary>
    /// Tests one member: a text box for each parameter of a method (or for the value of a property),
    /// Invoke (or Get and Set) buttons that hand the converted values to the callbacks given to
    /// Initialize, and the result or error below.
    /// </summary>
    public class TestMemberControl : UserControl
    {
        private const string NULL_TEXT = "<Null>";

        private Func<IExpressVirtualControl> mGetVirtualControl;
        private Func<MethodPrototypeSlim, object[], object> mTestMethod;
        private Action<PropertyPrototypeSlim, object> mTestPropertySet;
        private Func<PropertyPrototypeSlim, object> mTestPropertyGet;
        private VerifyCanTestCallback mVerifyCanTest;
        private MemberPrototypeSlim mMemberPrototype;
        private bool mCanTest;
        private readonly List<TextBox> mValueBoxes = new List<TextBox>();

        private readonly Label lblMember = new Label { Dock = DockStyle.Top, Height = 20 };
        private readonly TableLayoutPanel tblValues = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
        private readonly FlowLayoutPanel pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly Button btnInvoke = new Button { Text = "Invoke", AutoSize = true };
        private readonly Button btnGet = new Button { Text = "Get", AutoSize = true };
        private readonly Button btnSet = new Button { Text = "Set", AutoSize = true };
        private readonly TextBox txtResult = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        public TestMemberControl()
        {
            pnlButtons.Controls.AddRange(new Control[] { btnInvoke, btnGet, btnSet });
            Controls.Add(txtResult);
            Controls.Add(pnlButtons);
            Controls.Add(tblValues);
            Controls.Add(lblMember);

            btnInvoke.Click += (s, e) => RunTest(() => mTestMethod((MethodPrototypeSlim)mMemberPrototype, GetValues()), true);
            btnGet.Click += (s, e) => RunTest(() => mTestPropertyGet((PropertyPrototypeSlim)mMemberPrototype), true);
            btnSet.Click += (s, e) => RunTest(() => { mTestPropertySet((PropertyPrototypeSlim)mMemberPrototype, GetValues()[0]); return null; }, false);

            ShowMember();
        }

        /// <summary>
        /// The tester runs only while CanTest is true.
        /// </summary>
        public bool CanTest
        {
            get { return mCanTest; }
            set
            {
                mCanTest = value;
                UpdateButtons();
            }
        }

        /// <summary>
        /// The method or property to test; null shows nothing to test.
        /// </summary>
        public MemberPrototypeSlim MemberPrototype
        {
            get { return mMemberPrototype; }
            set
            {
                mMemberPrototype = value;
                ShowMember();
            }
        }

        /// <summary>
        /// The callbacks that run the tests. getVirtualControl is kept for the caller's control; the
        /// tester reaches it through the test callbacks only.
        /// </summary>
        public void Initialize(IServiceProvider serviceProvider, Func<IExpressVirtualControl> getVirtualControl,
            Func<MethodPrototypeSlim, object[], object> testMethod, Action<PropertyPrototypeSlim, object> testPropertySet = null,
            Func<PropertyPrototypeSlim, object> testPropertyGet = null, VerifyCanTestCallback verifyCanTest = null)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            mGetVirtualControl = getVirtualControl;
            mTestMethod = testMethod;
            mTestPropertySet = testPropertySet;
            mTestPropertyGet = testPropertyGet;
            mVerifyCanTest = verifyCanTest;
            UpdateButtons();
        }

        private void ShowMember()
        {
            tblValues.SuspendLayout();
            tblValues.Controls.Clear();
            mValueBoxes.Clear();
            txtResult.Text = string.Empty;

            if (mMemberPrototype is MethodPrototypeSlim method)
            {
                foreach (ParamPrototypeSlim param in method.Parameters)
                {
                    AddValueBox(param.Name + " (" + param.ParamTypeName + ")", param.ParamTypeName);
                }
            }
            else if (mMemberPrototype is PropertyPrototypeSlim property && property.CanWrite)
            {
                AddValueBox("Value (" + property.TypeName + ")", property.TypeName);
            }

            lblMember.Text = mMemberPrototype == null ? string.Empty : mMemberPrototype.Name + "  " + mMemberPrototype.GetDescription();
            tblValues.ResumeLayout();
            UpdateButtons();
        }

        private void AddValueBox(string caption, string typeName)
        {
            TextBox valueBox = new TextBox { Tag = typeName, Width = 200 };
            tblValues.Controls.Add(new Label { Text = caption, AutoSize = true });
            tblValues.Controls.Add(valueBox);
            mValueBoxes.Add(valueBox);
        }

        private void UpdateButtons()
        {
            PropertyPrototypeSlim property = mMemberPrototype as PropertyPrototypeSlim;

            btnInvoke.Visible = mMemberPrototype is MethodPrototypeSlim;
            btnGet.Visible = btnSet.Visible = property != null;
            btnInvoke.Enabled = mCanTest && mTestMethod != null;
            btnGet.Enabled = mCanTest && mTestPropertyGet != null && property != null && property.CanRead;
            btnSet.Enabled = mCanTest && mTestPropertySet != null && property != null && property.CanWrite;
        }

        /// <summary>
        /// Converts the text of each value box to the type its parameter names; a type that cannot be
        /// resolved keeps the text.
        /// </summary>
        private object[] GetValues()
        {
            object[] values = new object[mValueBoxes.Count];

            for (int i = 0; i < values.Length; i++)
            {
                string typeName = (string)mValueBoxes[i].Tag;
                Type type = Type.GetType(typeName) ?? BuiltinTypeHelper.GetBuiltinType(typeName);

                values[i] = type == null ? mValueBoxes[i].Text : ConvertHelper.ConvertTo(mValueBoxes[i].Text, type, false);
            }

            return values;
        }

        private void RunTest(Func<object> test, bool showResult)
        {
            string message;

            if (mVerifyCanTest != null && !mVerifyCanTest(out message))
            {
                txtResult.Text = message;
                return;
            }

            try
            {
                object result = test();
                txtResult.Text = showResult ? (result == null ? NULL_TEXT : result.ToString()) : "Done";
            }
            catch (Exception ex)
            {
                txtResult.Text = "Error: " + ex.GetRealException().Message;
            }
        }
    }
}
