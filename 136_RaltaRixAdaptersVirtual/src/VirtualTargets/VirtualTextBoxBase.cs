using System;
using System.ComponentModel;
using RaltaRix.Utils;
using RaltaRix.ComponentModel;
using Torrovio.RaltaRix;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Models.Application;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{              
    ///<summary>
    /// This target represents an abstract class for all textbox implementations.  VirtualTextBox and
    /// VirtualRichTextBox are two such implementations.  Methods and properties afforded by this textbox
    /// class are common to all textbox classes.
    ///</summary>
    ///<remarks></remarks>
    /// <!--IPC:True-->
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualTextBoxBaseDesigner,RaltaRix.Adapters.Virtual.Design",
         "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")] 
    public abstract class VirtualTextBoxBase : VirtualControl, ITextBoxBaseTarget
	{
        private IVirtualTextBoxBase mVirtualTextBoxBase;

        public override void Initialize(Torrovio.Remoting.IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mVirtualTextBoxBase = (IVirtualTextBoxBase)GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }

        /// <summary>
        /// Gets or sets the maximum number of characters that can be entered into this text box.
        /// </summary>
        [Description("Gets or sets the maximum number of characters that can be entered into this text box.")]		
		public virtual int MaxLength
		{
			get 
			{
                int nMaxLength;

                nMaxLength = mVirtualTextBoxBase.GetMaxLength(ref mObjectId);
                return nMaxLength;
			}
			set 
			{
                mVirtualTextBoxBase.SetMaxLength(ref mObjectId, value);
			}
		}

        /// <summary>
        /// Gets or sets whether the text in this text box can be changed by the user.
        /// </summary>
        [Description("Gets or sets whether the text in this text box can be changed by the user.")]
        [DefaultValue(false)]
		public virtual bool ReadOnly
		{
			get 
			{
                bool readonlyCheck;

                readonlyCheck = mVirtualTextBoxBase.GetReadOnly(ref mObjectId);
                return readonlyCheck;
            }
			set 
			{
                mVirtualTextBoxBase.SetReadOnly(ref mObjectId, value);
			}
		}

		/// <summary>
		/// Gets the length of the text contained in the text box.
		/// </summary>
		[Description("Gets the length of the text contained in the text box.")]
        public int TextLength
        {
            get
            {
                int textLength;
                textLength = mVirtualTextBoxBase.GetTextLength(ref mObjectId);

                return textLength;
            }
        }
        
        /// <summary>
        /// Appends specified text to this text box.
        /// </summary>
        /// <param name="text">Specified text to be appended to this text box.</param>
        public void AppendText(string text)
        {
            mVirtualTextBoxBase.AppendText(ref mObjectId, text);
        }

        /// <summary>
        /// Clears the contents of this text box.
        /// </summary>
        public void Clear()
        {
            mVirtualTextBoxBase.Clear(ref mObjectId);
        }

        public override void AddControlMetadata(ControlModel controlModel)
        {
            if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));
            base.AddControlMetadata(controlModel);
            controlModel.Metadata["MaxLength"] = MaxLength;
            controlModel.Metadata["ReadOnly"] = ReadOnly;
        }

        #region ITextBoxBaseTarget Implementation
        
        [Browsable(false)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        [Browsable(false)]
        public override string Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
            }
        }
        
        public void SetValue(object value)
        {
            Text = ConvertHelper.SafeConvert<string>(value);
        }

        public object GetValue()
        {
            return Text;
        }

        #endregion

    }
}
