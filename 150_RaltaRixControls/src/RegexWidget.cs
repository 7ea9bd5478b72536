/*
 * Holds a regular expression pattern and a replacement string as plain settable properties, and
 * applies them to input text through Replace. Replace builds a new Regex from the current pattern
 * on every call, so the pattern and replacement must both be set before Replace is first used. The
 * constructors only create the internal components container; the overload taking a container also
 * registers the widget with it, so disposing that container disposes the widget too.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

// RaltaRix namespace imports
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls
{
	/// <summary>
	/// A component used to perform a regular expression replacment on a provided input string.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
    [System.Drawing.ToolboxBitmap(typeof(RegexWidget), "RegexWidget.bmp")]
    [RaltaRix.Design.DefaultConnectableMemberAttribute("Replace", System.Reflection.MemberTypes.Method)]
    [RaltaRix.Design.StartingMemberAttribute("Replace", System.Reflection.MemberTypes.Method)]
    public class RegexWidget : System.ComponentModel.Component
	{
        /// <summary>
        /// Created by InitializeComponent in both constructors and disposed only when Dispose runs
        /// with disposing set to true.
        /// </summary>
        private System.ComponentModel.Container components;

        #region Class State
        private string mPattern;
        private string mReplace;
        #endregion

        #region Constructor/Dispose
        /// <summary>
        /// Initializes a new instance of the RegexWidget class.
        /// </summary>
        /// <param name="container">The Container to which you would like to add the new RegexWidget.</param>
        public RegexWidget(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			// Runs after the widget is added to the container, so the components field is filled
			// for either constructor.
			InitializeComponent();
		}

        /// <summary>
        /// Initializes a new instance of the RegexWidget class.
        /// </summary>
        public RegexWidget()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();
		}

        /// <summary>
        /// Disposes the RegexWidget instance.
        /// </summary>
        /// <param name="disposing">Provided by the CLR</param>
		protected override void Dispose(bool disposing)
		{
			// Managed components are released only on an explicit Dispose; the finalizer path
			// passes false and skips them.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Initializes the underlying components of the RegexWidget instance.
        /// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
        }
        #endregion

        #region Public Interface
        /// <summary>
        /// Available to the callers of the RaltaRix project, the regular expression pattern to be used in a Regex object.
        /// </summary>
        public string Pattern
		{
			get {return mPattern;}
			set {mPattern = value;}
		}

        /// <summary>
        /// Available to the callers of the RaltaRix project, the replacement string to be used in a Regex object.
        /// </summary>
		public string Replacement
		{
			get {return mReplace;}
			set {mReplace = value;}
		}

        /// <summary>
        /// Perform a Regular Expression replacement on a string.
        /// </summary>
        /// <param name="input">The input string to transform.</param>
        /// <returns>The replaced string.</returns>
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public string Replace(string input)
        {
            // A new Regex is built on every call, so a changed Pattern takes effect on the next
            // Replace; a null pattern makes the Regex constructor throw ArgumentNullException.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(mPattern);
            // Every match is replaced, and group references in the replacement are expanded, e.g.
            // pattern "(\d+)" with replacement "<$1>" turns input "a12b3" into "a<12>b<3>".
            return regex.Replace(input, mReplace);
        }
        #endregion
    }
}
