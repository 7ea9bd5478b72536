using System;
using System.ComponentModel;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Text.Automation
{
	/// <summary>
	/// A run of characters of a screen: Length characters from the 1-based Position, counted from
	/// the offset of the screen or partial screen that holds it. Its Text reads them from the
	/// screen and writes them back to it.
	/// </summary>
	[ToolboxItem(false)]
	public class Region : MatchControl
	{
		[EventName("TextChanged")]
		protected static readonly object TextChangedEvent = new object();

		private int mPosition;
		private int mLength;

		[MemberVisibility(MemberVisibilityLevel.Public)]
		public event EventHandler TextChanged
		{
			add { AddEventHandler(TextChangedEvent, value); }
			remove { RemoveEventHandler(TextChangedEvent, value); }
		}

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		[Category(TextAdapter.TERMINAL_CATEGORY)]
		public virtual int Position
		{
			get { return mPosition; }
			set { mPosition = value; }
		}

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		[Category(TextAdapter.TERMINAL_CATEGORY)]
		public virtual int Length
		{
			get { return mLength; }
			set { mLength = value; }
		}

		/// <summary>The screen the region is attached to, or null while it is not created.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public NativeScreen NativeScreen
		{
			get
			{
				TextTarget textTarget = Target as TextTarget;
				return textTarget == null ? null : textTarget.NativeScreen;
			}
		}

		/// <summary>
		/// The text of the region. Leading and trailing spaces are trimmed when the adapter says so.
		/// Setting it writes the text at the region's place: straight into the screen, or by moving
		/// the cursor there and typing it when the adapter sets region text with keys.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual string Text
		{
			get
			{
				VerifyScreen();
				string screenText = NativeScreen.Text ?? string.Empty;
				int start = GetScreenPosition() - 1;
				if (start < 0 || start >= screenText.Length)
					return string.Empty;
				string text = screenText.Substring(start, Math.Min(mLength, screenText.Length - start));

				TextAdapter adapter = Adapter as TextAdapter;
				return adapter == null || adapter.TrimRegionText ? text.Trim() : text;
			}
			set
			{
				VerifyScreen();
				string text = value ?? string.Empty;
				if (text.Length > mLength)
					text = text.Substring(0, mLength);

				TextAdapter adapter = Adapter as TextAdapter;
				if (adapter != null && adapter.SetRegionTextWithSendKey)
				{
					NativeScreen.SetCursorPosition(GetScreenPosition());
					NativeScreen.Session.SendKeyString(text);
				}
				else
					NativeScreen.CopyTextToScreen(GetScreenPosition(), text);
			}
		}

		/// <summary>
		/// Position on the whole screen: the region's position plus the offset of the partial screen
		/// (or target) it stands in.
		/// </summary>
		protected int GetScreenPosition()
		{
			TextTarget textTarget = Target as TextTarget;
			if (textTarget == null)
				return mPosition;
			int offset = textTarget.Offset;
			if (textTarget.AttachedControl is PartialScreen)
				offset = ((PartialScreen)textTarget.AttachedControl).CurrentOffset;
			return offset + mPosition;
		}

		/// <summary>Throws when the region is not on the current screen.</summary>
		protected void VerifyScreen()
		{
			if (NativeScreen == null)
				throw new Torrovio.Exceptions.BaseApplicationException(string.Format("The region {0} is not on the current screen.", Name));
		}

		protected override Type GetAllowedTargetType()
		{
			return typeof(TextTarget);
		}

		/// <summary>A region with no match rules of its own stands wherever its screen stands.</summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public override bool IsMatch(ITarget target)
		{
			if (MatchRules.Count == 0)
				return target is TextTarget;
			return base.IsMatch(target);
		}

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual void OnScreenTextChanged(EventArgs args)
		{
			FireEvent(TextChangedEvent, args);
		}
	}
}
