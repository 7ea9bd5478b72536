using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Targets;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Text.Automation
{
	/// <summary>
	/// What a screen and a partial screen share: the native screen they stand on, the offset their
	/// regions count from, matching against a <see cref="TextTarget"/>, and attaching their regions
	/// and fields when they match.
	/// </summary>
	[ToolboxItem(false)]
	public abstract class BaseScreen : MatchControl
	{
		[EventName("TextChanged")]
		protected static readonly object ScreenTextChangedEvent = new object();

		private NativeScreen mNativeScreen;
		private int mCurrentOffset;
		private bool mCreatedState;

		/// <summary>Raised before the screen is detached from the native screen.</summary>
		public event EventHandler Destroying;

		/// <summary>Raised when a text target is offered to the screen, before it is matched.</summary>
		public event EventHandler Attaching;

		[MemberVisibility(MemberVisibilityLevel.Public)]
		public event EventHandler TextChanged
		{
			add { AddEventHandler(ScreenTextChangedEvent, value); }
			remove { RemoveEventHandler(ScreenTextChangedEvent, value); }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public NativeScreen NativeScreen
		{
			get { return mNativeScreen; }
		}

		/// <summary>The offset (in characters) on the native screen at which this screen was matched.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int CurrentOffset
		{
			get { return mCurrentOffset; }
			set { mCurrentOffset = value; }
		}

		/// <summary>The whole text of the native screen the screen stands on.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string Text
		{
			get { return mNativeScreen == null ? null : mNativeScreen.Text; }
		}

		[Browsable(false)]
		public override bool IsCreated
		{
			get { return mCreatedState || base.IsCreated; }
		}

		protected internal void SetNativeScreen(NativeScreen nativeScreen)
		{
			mNativeScreen = nativeScreen;
		}

		/// <summary>Marks the screen created before its Created handlers run.</summary>
		protected void SetCreatedState()
		{
			mCreatedState = true;
		}

		protected override Type GetAllowedTargetType()
		{
			return typeof(TextTarget);
		}

		/// <summary>
		/// Matches the target and, when it matches, takes its native screen and offset and attaches
		/// the screen with its regions and fields.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public override bool Attach(ITarget target)
		{
			TextTarget textTarget = target as TextTarget;
			if (textTarget == null)
				return false;

			Attaching?.Invoke(this, EventArgs.Empty);
			if (!CanMatch || !IsMatch(target))
				return false;

			SetNativeScreen(textTarget.NativeScreen);
			mCurrentOffset = textTarget.Offset;
			return AttachInternal(target);
		}

		/// <summary>
		/// Regions and fields attach to the screen's target; partial screens are matched apart,
		/// at every offset where they stand (<see cref="MatchPartialScreens"/>).
		/// </summary>
		protected override void AttachControls(ITarget target)
		{
			foreach (IControl control in Controls)
			{
				if (control is PartialScreen)
					continue;
				control.Attach(target);
			}
		}

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public override void Detach()
		{
			bool wasCreated = IsCreated;
			if (wasCreated && Destroying != null)
				Destroying(this, EventArgs.Empty);

			if (Target != null)
				base.Detach();
			else
			{
				DetachControls();
				if (wasCreated)
					OnDestroyed(new ControlDestroyedEventArgs(false));
			}

			mCreatedState = false;
			mNativeScreen = null;
		}

		protected override void OnDestroyed(ControlDestroyedEventArgs args)
		{
			mCreatedState = false;
			base.OnDestroyed(args);
		}

		/// <summary>Raises TextChanged on the screen and on its regions and fields.</summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual void OnScreenTextChanged(EventArgs args)
		{
			FireEvent(ScreenTextChangedEvent, args);
			foreach (IControl control in Controls)
			{
				Region region = control as Region;
				if (region != null && region.IsCreated)
					region.OnScreenTextChanged(args);
			}
		}

		/// <summary>The key of this screen, for the key context of its clones.</summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual KeyContext GetKeyContext()
		{
			KeyContext context = new KeyContext();
			context.Push(new SimpleKey(Key));
			return context;
		}

		/// <summary>
		/// The screens standing on the current screen from this one down: this screen when it is
		/// matched (a partial screen: each instance that is), then the matched partial screens under
		/// it. With partialScreensOnly, whole screens are left out.
		/// </summary>
		public virtual List<BaseScreen> GetMatchedChildScreens(bool partialScreensOnly)
		{
			List<BaseScreen> screens = new List<BaseScreen>();
			PartialScreen partialScreen = this as PartialScreen;
			if (partialScreen != null)
				screens.AddRange(partialScreen.MatchedScreens);
			else if (IsCreated && !partialScreensOnly)
				screens.Add(this);

			foreach (BaseScreen screen in screens.ToArray())
				foreach (IControl control in screen.Controls)
				{
					BaseScreen child = control as BaseScreen;
					if (child != null)
						screens.AddRange(child.GetMatchedChildScreens(partialScreensOnly));
				}
			return screens;
		}

		/// <summary>
		/// The names from the outermost screen down to this one ("Orders.Item"); a partial screen adds
		/// the offset it stands at.
		/// </summary>
		public virtual string GetFullDescription()
		{
			string description = Name;
			for (IControl parent = Parent; parent is BaseScreen; parent = parent.Parent)
				description = ((BaseScreen)parent).Name + "." + description;
			if (this is PartialScreen)
				description += string.Format(" (offset {0})", mCurrentOffset);
			return description;
		}

		/// <summary>What kind of screen it is, as the designer names it: "Partial Screen" or "Screen".</summary>
		public static string GetTypeDescription(BaseScreen screen)
		{
			return screen is PartialScreen ? "Partial Screen" : "Screen";
		}

		/// <summary>
		/// Matches the partial screens of the container against the native screen of the target:
		/// a partial screen with match rules is tried at the start of every row and stands (as the
		/// prototype or a clone) at each row where its rules match; one without rules stands once,
		/// at the target's offset. Instances whose row no longer matches are detached, instances
		/// still matching stay, and new rows get new instances.
		/// </summary>
		public static void MatchPartialScreens(IControl container, TextTarget target)
		{
			if (container != null)
				MatchPartialScreens(container.Controls, container.Adapter as ITextAdapter, target);
		}

		/// <summary>Matches the partial screens that stand directly under the adapter.</summary>
		public static void MatchPartialScreens(IAdapter adapter, TextTarget target)
		{
			if (adapter != null)
				MatchPartialScreens(adapter.Controls, adapter as ITextAdapter, target);
		}

		private static void MatchPartialScreens(ControlList controls, ITextAdapter adapter, TextTarget target)
		{
			if (controls == null || target == null || target.NativeScreen == null)
				return;

			NativeScreen nativeScreen = target.NativeScreen;
			string text = nativeScreen.Text ?? string.Empty;
			int columns = nativeScreen.Session == null ? 0 : nativeScreen.Session.Columns;

			foreach (IControl control in controls.ToArray())
			{
				PartialScreen partialScreen = control as PartialScreen;
				if (partialScreen == null)
					continue;

				List<int> offsets = new List<int>();
				if (partialScreen.MatchRules.Count == 0 || columns <= 0)
					offsets.Add(target.Offset);
				else
					for (int offset = 0; offset < text.Length; offset += columns)
						offsets.Add(offset);

				List<int> matchedOffsets = new List<int>();
				foreach (int offset in offsets)
				{
					TextTarget rowTarget = CreateTarget(adapter, nativeScreen, offset, partialScreen);
					if (partialScreen.IsMatch(rowTarget))
						matchedOffsets.Add(offset);
				}

				// Detach the instances that stand on another screen or on a row that no longer matches.
				foreach (PartialScreen instance in partialScreen.MatchedScreens)
				{
					if (instance.NativeScreen != nativeScreen || !matchedOffsets.Contains(instance.CurrentOffset))
						instance.Detach();
					else
					{
						matchedOffsets.Remove(instance.CurrentOffset);
						instance.OnScreenTextChanged(EventArgs.Empty);
					}
				}

				foreach (int offset in matchedOffsets)
					partialScreen.Attach(CreateTarget(adapter, nativeScreen, offset, partialScreen));

				partialScreen.SortPartialScreens();
			}
		}

		private static TextTarget CreateTarget(ITextAdapter adapter, NativeScreen nativeScreen, int offset, IControl attachedControl)
		{
			TextTarget target = adapter == null ? null : adapter.CreateTextTarget(nativeScreen, offset, attachedControl);
			return target ?? new TextTarget(nativeScreen, offset, attachedControl);
		}
	}
}
