/*
 * Cuts a fixed range out of each input string, using the Start and Length values kept in the
 * component, so the range is set once and then applied to every string passed to Substring. Both
 * values default to 0 until they are assigned.
 */
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls
{
    /// <summary>
    /// Summary description for SubstringWidget.
    /// </summary>
    [ToolboxItem(false)]
    [ToolboxBitmap(typeof(SubstringWidget), "RegexWidget.bmp")]
	[RaltaRix.Design.DefaultConnectableMember("Substring", MemberTypes.Method), StartingMember("Substring", MemberTypes.Method)]
	public class SubstringWidget : System.ComponentModel.Component
	{
        private System.ComponentModel.Container components = null;

        public SubstringWidget(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            InitializeComponent();
        }
        public SubstringWidget()
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        /// <summary>
        /// Zero-based start position used by Substring; there are no range checks when it is set.
        /// </summary>
        private int mStart;

        public int Start
        {
            get { return mStart; }
            set { mStart = value; }
        }

        private int mLength;

        public int Length
        {
            get { return mLength; }
            set { mLength = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Common)]
        public string Substring(string input)
        {
            // No clamping is done: an input shorter than Start + Length throws
            // ArgumentOutOfRangeException, and with both values at 0 the result is an empty
            // string.
            return input.Substring(mStart, mLength);
        }
	}
}
