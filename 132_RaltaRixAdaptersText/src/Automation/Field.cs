/*
 * Ties a text-screen field control to the native field at its absolute screen position, so its
 * protection and intensity can be read from the live screen. The absolute position is the
 * control's own Position plus the offset of its text target, or the current offset of a
 * PartialScreen attached to that target. Attach can bind the native field eagerly by an exact
 * position-and-length match, and only when the session is designing or runtime validation is on.
 * Otherwise NativeTextField finds it on first read and caches it until Detach clears it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.TypeManagement;
using RaltaRix.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Utils.Extensions;
using RaltaRix.Adapters.Text.Targets;
using RaltaRix.Adapters.Text.NativeClasses;

namespace RaltaRix.Adapters.Text.Automation
{
	[ToolboxBitmap(typeof(TextBox))]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Necessary to reference or catch platform exception.")]
	public class Field: Region
	{
		#region Private Class Members

		/// <summary>
		/// Cached native field, set by Attach or by the first NativeTextField read, and reset to
		/// null by Detach.
		/// </summary>
		private RaltaRix.Adapters.Text.NativeClasses.NativeField mTextField = null;
		#endregion

		#region Public Static Members

        [MemberVisibility(MemberVisibilityLevel.Internal)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public RaltaRix.Adapters.Text.NativeClasses.NativeField NativeTextField
		{
			get
			{
				// The search starts two positions before this field, or at 1 when ScreenPosition
				// is 2 or less, so FindNextField reaches the field starting here. For example,
				// ScreenPosition 10 starts the search at 8, and the result is kept only if it
				// begins exactly at 10 and is at least Length long.
				if (mTextField == null)
				{
                    int searchStartPosition = this.ScreenPosition;
					int startMinusTwo = searchStartPosition > 2 ? searchStartPosition - 2 : 1;
					mTextField = NativeScreen.FindNextField(ref startMinusTwo);
					if (mTextField.Position != searchStartPosition || mTextField.Length < Length)
						mTextField = null;
				}
				
				return mTextField;
			}
		}

		[MemberVisibility(MemberVisibilityLevel.Public)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool Protected
		{
			get
			{
				VerifyScreen();
				// With no matching native field, the control is reported as protected.
				return NativeTextField == null || NativeTextField.Protected;
			}
		}

        [MemberVisibility(MemberVisibilityLevel.Internal)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int ScreenPosition
		{
			get
			{
				// Example: a target offset of 80 and a Position of 5 give an absolute position of
				// 85. When the target's attached control is a PartialScreen, its CurrentOffset
				// replaces the target's offset.
				RaltaRix.Adapters.Text.Targets.TextTarget textTarget = this.Target as RaltaRix.Adapters.Text.Targets.TextTarget;
				if (textTarget != null)
				{
					int offset = textTarget.Offset;
					if (textTarget.AttachedControl != null && textTarget.AttachedControl is PartialScreen)
						offset = ((PartialScreen)textTarget.AttachedControl).CurrentOffset;
					return offset + this.Position;
				}
				else
					return this.Position;
			}
		}

        [MemberVisibility(MemberVisibilityLevel.Internal)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool HighIntensity
		{
			get
			{
				VerifyScreen();
				// With no matching native field, this reports normal intensity.
				return NativeTextField != null && NativeTextField.HighIntensity;
			}
		}

		#endregion


		#region Public Methods

        [MemberVisibility(MemberVisibilityLevel.Internal)]
		public override void Detach()
		{
			// Clearing the cache makes the next NativeTextField read search the screen again.
			mTextField = null;
			base.Detach ();
		}

        [MemberVisibility(MemberVisibilityLevel.Internal)]
		public override bool Attach(ITarget target)
		{
            if(target is WindowsProcess)
                return false;

			TextTarget textTarget = target as TextTarget;
			if (textTarget == null)
				throw new Torrovio.Exceptions.BaseApplicationException("Target is not a TextTarget");

			// Unlike the lazy lookup, this match needs an exact length, and the first field in the
			// screen's Fields order that fits wins.
			if (textTarget.NativeScreen.Session.Designing ||
				textTarget.NativeScreen.DoRuntimeFieldValidation)
			{
				int offset = textTarget.Offset;
				if (textTarget.AttachedControl != null && textTarget.AttachedControl is PartialScreen)
					offset = ((PartialScreen)textTarget.AttachedControl).CurrentOffset;

				RaltaRix.Diagnostics.Diagnostic.TraceVerbose (RaltaRix.Diagnostics.TraceCategory.TEXT, this.Adapter, this, "Attach: Looking for a field on screen that corresponds to this field control");
                foreach (RaltaRix.Adapters.Text.NativeClasses.NativeField field in textTarget.NativeScreen.Fields)
				{
					if (field.Position ==  this.Position + offset &&
						field.Length == this.Length)
					{
						RaltaRix.Diagnostics.Diagnostic.TraceVerbose (RaltaRix.Diagnostics.TraceCategory.TEXT, this.Adapter, this, String.Format("Attach: Found a matching field at position {0}", field.Position));
						mTextField = field;
						break;
					}
				}
				if (mTextField == null && textTarget.NativeScreen.Session.Designing)
				{
					RaltaRix.Diagnostics.Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.TEXT, String.Format("Could not find matching field on screen at position+offset={0}, length={1}", this.Position + offset, this.Length));
				}
			}

			// Base attachment always runs, whether or not a native field was found.
			return base.Attach (target);
		}

		#endregion
	}
}
