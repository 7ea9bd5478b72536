/*
 * Wraps an ILinkLabelTarget behind a label control. PerformLinkClick passes a link string to the
 * target that VerifyTarget returns. When a target is attached, its LinkClick is hooked, so each
 * click is raised again through FireEvent to the handlers stored under the LinkClickEvent key.
 */
namespace RaltaRix.Adapters.DotNet.WindowsForms.Controls
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using RaltaRix.Design;
	using RaltaRix.Diagnostics;
	using RaltaRix.TypeManagement;
	using RaltaRix.Utils;

	[ToolboxBitmapAttribute(typeof(System.Windows.Forms.LinkLabel))]
	[ToolboxItem(false)]
	public class LinkLabel : RaltaRix.Adapters.Controls.Label
	{
		#region Fields

		/// <summary>
		/// Key under which LinkClick handlers are stored and fired.
		/// </summary>
		protected static readonly object LinkClickEvent = new object();

		#endregion
		#region Properties
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.NoDesignTime)]
		public virtual ILinkLabelTarget LinkLabelTarget
			{
				get
					{
						// Yields null when the attached target does not implement
						// ILinkLabelTarget, because the as cast does not throw.
						return this.Target as ILinkLabelTarget;
					}
			}

		#endregion

		[MemberVisibility(MemberVisibilityLevel.RuntimeOnly)]
		public virtual void PerformLinkClick(string link)
			{
				ILinkLabelTarget linkLabelTarget = VerifyLinkLabelTarget();
				linkLabelTarget.PerformLinkClick(link);
			}

		[MemberVisibility(MemberVisibilityLevel.NoDesignTime)]
		public virtual ILinkLabelTarget VerifyLinkLabelTarget()
			{
				return VerifyTarget() as ILinkLabelTarget;
			}

		[ExpeditorPropertyDefinition("LinkClick", ValueSource.EventArgs, "Link", ValueSetTechnique.Method, "PerformLinkClick")]
		[Synchronicity(Synchronicity.Synchronous)]
		[MemberVisibility(MemberVisibilityLevel.NoInteractiveRuntime)]
		public event LinkLabelTargetEventHandler LinkClick
			{
				add
					{
						AddEventHandler(LinkClickEvent, value);
					}

				remove
					{
						RemoveEventHandler(LinkClickEvent, value);
					}
			}

		protected override void AttachTarget(ITarget target)
			{
				base.AttachTarget(target);
				try
					{
						// If LinkLabelTarget is null this line throws; the exception is published
						// and swallowed, so attachment still ends with the base target set.
						LinkLabelTarget.LinkClick += new LinkLabelTargetEventHandler(OnLinkClick);
					}
				catch(Exception exception)
					{
						Diagnostic.PublishException(exception);
					}
			}

		protected virtual void OnLinkClick(object sender, LinkClickEventArgs e)
			{
				FireEvent(LinkClickEvent, e);
			}
	}
}
