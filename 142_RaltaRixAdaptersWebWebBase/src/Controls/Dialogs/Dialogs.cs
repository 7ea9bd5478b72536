/*
 * Declares browser dialog controls that each accept exactly one virtual browser dialog target
 * type, plus a placeholder parent control. BrowserDialog ties GetAllowedTargetType to
 * SupportsTargetType and exposes the target's Url once the control exists.
 */
using Torrovio.RaltaRix;
using System;
using System.Windows.Forms;
using RaltaRix.Adapters.Controls;
using RaltaRix.TypeManagement;
using System.Drawing;
using System.Windows.Forms.Design;
using RaltaRix.Design;
using RaltaRix.Adapters;
using RaltaRix.Automation;
using RaltaRix.Diagnostics;
using System.ComponentModel;
using System.ComponentModel.Design;
using Torrovio.UIAutomation;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation;
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs;
using RaltaRix.Adapters.Web.WebBase.Controls.Dialogs;

namespace RaltaRix.Adapters.Web.WebBase.Controls.Dialogs
{
	public class AlertDialog : GenericDialog
	{
		protected override System.Type GetAllowedTargetType()
		{
			return typeof(VirtualBrowserAlertDialogTarget);
		}
	}

	/// <summary>
	/// Reports itself as a placeholder in every case.
	/// </summary>
	[ObjectExplorerCapabilities(false), ToolboxBitmap(typeof(DialogParent), "FileUtils.bmp")]
	public class DialogParent : ControlBase
	{
		public override bool IsPlaceHolder
		{
			get { return true; }
		}
	}

	public class ConfirmDialog : GenericDialog
	{
		protected override System.Type GetAllowedTargetType()
		{
			return typeof(VirtualBrowserConfirmDialogTarget);
		}
	}

	public class PromptDialog : GenericDialog
	{
		protected override System.Type GetAllowedTargetType()
		{
			return typeof(VirtualBrowserPromptDialogTarget);
		}

	}

	public class GenericDialog : BrowserDialog
	{
		/// <summary>
		/// Browsable(false) and hidden serialization keep this out of the property grid and out of
		/// designer-generated code.
		/// </summary>
		[MemberVisibilityAttribute(MemberVisibilityLevel.Advanced)]
		[ExtendedMetadataAttribute(true), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CreatedPost191 { get; set; }

		protected override System.Type GetAllowedTargetType()
		{
			return typeof(VirtualBrowserGenericDialogTarget);
		}
	}

	public class SystemDialog : BrowserDialog
	{
		protected override System.Type GetAllowedTargetType()
		{
			return typeof(VirtualBrowserSystemDialogTarget);
		}
	}

	public class PrintDialog : BrowserDialog
	{
		protected override System.Type GetAllowedTargetType()
		{
			return typeof(VirtualBrowserPrintDialogTarget);
		}
	}

	[ToolboxBitmap(typeof(System.Windows.Forms.MdiClient))]
	[ObjectExplorerCapabilities(SupportsHideOnSingleChild = false)]
	public abstract class BrowserDialog : RaltaRix.Adapters.Controls.Control
	{
		/// <summary>
		/// Declared with new, so it hides rather than overrides the base member: calls through a
		/// base-class reference reach the base version. Matching is exact, so AlertDialog accepts
		/// VirtualBrowserAlertDialogTarget but not a subclass of it.
		/// </summary>
		[MemberVisibilityAttribute(MemberVisibilityLevel.Advanced)]
		public new bool SupportsTargetType(Type targetType)
		{
			return GetAllowedTargetType() == targetType;
		}

		[Browsable(false), Description("The full Url of the document that created this dialog"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Url
		{
			// Throws ControlNotCreatedException instead of returning null when no usable target
			// exists.
			get { return VerifyDialogTarget().Url; }
		}

		protected override System.Type GetAllowedTargetType()
		{
			return typeof(VirtualBrowserDialogTarget);
		}

		private VirtualBrowserDialogTarget VerifyDialogTarget()
		{
			// Fails both when WaitForCreate returns false and when a target exists but is not a
			// VirtualBrowserDialogTarget.
			if (WaitForCreate())
			{
				VirtualBrowserDialogTarget dialogTarget = Target as VirtualBrowserDialogTarget;
				if (dialogTarget != null)
					return dialogTarget;
			}

			throw new ControlNotCreatedException(this);
		}
	}
}
