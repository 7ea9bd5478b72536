using System;
using System.ComponentModel;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.RaltaRix.Services;


namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    ///<summary>
	/// This target represents an ordinary textbox.  Methods and properties include support for
	/// multi-line text boxes and rich text boxes.  Not all versions of the methods and properties
	/// work on all subclasses of this textbox class.  Rich text boxes do not support the
	/// EM_SETPASSWORDCHAR operation, for example.
	/// <seealso cref="VirtualRichTextBox"/>
	///</summary>
	///<remarks></remarks>
    /// <!--IPC:True-->
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.TextBox))]
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualTextBoxDesigner,RaltaRix.Adapters.Virtual.Design",
         "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualTextBox : VirtualTextBoxBase, ITextBoxTarget, ISensitiveControl
    {
        private IVirtualTextBox mVirtualTextBox;

        public override void Initialize(Torrovio.Remoting.IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mVirtualTextBox = (IVirtualTextBox)GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }

        /// <summary>
        /// Gets or sets whether this text box contains a password.
        /// </summary>
        [Description("Gets or sets whether this text box contains a password.")]
        [DefaultValue(false)]
		public virtual bool IsPassword
		{
			get 
			{
				return mVirtualTextBox.GetIsPassword(ref mObjectId);
			}
			set 
			{
                mVirtualTextBox.SetIsPassword(ref mObjectId, value);
			}
		}

		/// <summary>
		/// Gets or sets the character to display in this text box, if this is a password text box.
		/// </summary>
		[Description("Gets or sets the character to display in this text box, if this is a password text box.")]		
		public virtual char PasswordChar
		{
			get 
			{
                char passChar;
                passChar = mVirtualTextBox.GetPasswordChar( ref mObjectId);
                return passChar;
			}
			set 
			{
                mVirtualTextBox.SetPasswordChar( ref mObjectId, value);
			}
		}

        public override void AddControlMetadata(ControlModel controlModel)
        {
            if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));
            base.AddControlMetadata(controlModel);
            controlModel.Metadata["IsPassword"] = IsPassword;
        }

        #region ISensitiveControl Members

        [Browsable(false)]
        public bool InherentlySensitive
        {
            get { return IsPassword; }
        }

        #endregion
    }
}
