using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.ComponentModel;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;



namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	/// <summary>
	/// The target representing Microsoft.Win32.RichTextBox.
	/// <!--IPC:True-->
	/// </summary>
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.RichTextBox))]
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualRichTextBoxDesigner,RaltaRix.Adapters.Virtual.Design",
        "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")] 
	public class VirtualRichTextBox : VirtualTextBoxBase, IRichTextBoxTarget
	{
        private RaltaRix.Virtual.Interfaces.IVirtualRichTextBox mVirtualRichTextBox;

        public override void Initialize(Torrovio.Remoting.IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mVirtualRichTextBox = (RaltaRix.Virtual.Interfaces.IVirtualRichTextBox)GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }


		/// <summary>
		/// Sets and Gets the contents of the RichTextBox in Rich Text Format (RTF).
		/// </summary>
		[Description("Sets and Gets the contents of the RichTextBox in Rich Text Format (RTF).")]		
		public virtual string Rtf
		{
            get
            {
                string rtf;

                rtf = mVirtualRichTextBox.GetRtf( ref mObjectId);
                return rtf;
            }
            set
            {
                mVirtualRichTextBox.SetRtf( ref mObjectId, value);
            }
		}

    }
}
