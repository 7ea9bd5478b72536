using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.DotNetControls;
using RaltaRix.Diagnostics;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.Exceptions;
using Torrovio.RaltaRix;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// An adapter control that corresponds to Windows controls that have a PushButton interface on which it is based.
	/// </summary>
	[ ToolboxBitmap(typeof(System.Windows.Forms.Button)), DesignerCategory("Code"), ToolboxItem(false) ]
	public class ToolBarButton : MatchControl
	{
        /// <summary>Represents the Click event.</summary>
        [ EventName("Click") ]
		protected static readonly object ClickEvent = new object();

        /// <summary>Represents the Clicking event.</summary>
        [ EventName("Clicking") ]
        protected static readonly object ClickingEvent = new object();

		/// <summary>Represents the Enable Changed event.</summary>
        [ EventName("EnabledChanged") ]
		protected static readonly object EnabledChangedEvent = new object();

		/// <summary>
		/// Set when the button is detached as a zombie while the adapter is running. The instance
		/// keeps its state, so a later Attach can revive it.
		/// </summary>
		private bool mIsZombie;

		/// <summary>
		/// Gets or sets a value indicating whether the control or the checkbox corresponding to the control is enabled.
		/// </summary>
		/// <returns>true if the control or the checkbox corresponding to the control is enabled;otherwise, false.</returns>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual bool Enabled
		{
			get
			{
				var toolBarButtonTarget = VerifyToolBarButtonTarget();
				return toolBarButtonTarget.Enabled;
			}
			set
			{
				var toolBarButtonTarget = VerifyToolBarButtonTarget();
				toolBarButtonTarget.Enabled = value;
			}
		}
		
		/// <summary>
		/// Gets the id of the toolbar.
		/// </summary>
		/// <returns>The id of the toolbar.</returns>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual int ButtonId
		{
			get
			{
				var toolBarButtonTarget = VerifyToolBarButtonTarget();
				return toolBarButtonTarget.ButtonId;
			}
		}
		
		/// <summary>
		/// Gets a value representing the position of the item in the list.
		/// </summary>
		/// <returns>A zero-based value representing the position of the item within the underlying list. The default is -1, indicating the control is not associated with an item in a list.</returns>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual int Index
		{
			get
			{
				var toolBarButtonTarget = VerifyToolBarButtonTarget();
				return toolBarButtonTarget.Index;
			}
		}
		
		/// <summary>
		/// Gets or sets whether a ToolBarButton is pushed.
		/// </summary>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual bool Pushed
		{
			get
			{
				var toolBarButtonTarget = VerifyToolBarButtonTarget();
				return toolBarButtonTarget.Pushed;
			}
			set
			{
				var toolBarButtonTarget = VerifyToolBarButtonTarget();
				toolBarButtonTarget.Pushed = value;
			}
		}
		
		/// <summary>
		/// Gets the bounds defining the rectangular area the item occupies.
		/// </summary>
		/// <returns>A rectangle that represents the dimensions of the item.</returns>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual Rectangle Rectangle
		{
			get
			{
				var toolBarButtonTarget = VerifyToolBarButtonTarget();
				return toolBarButtonTarget.Rectangle;
			}
		}
		
		/// <summary>
		/// Gets the ToolBarButtonStyle of a ToolBarButton.
		/// </summary>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual ToolBarButtonStyle Style
		{
			get
			{
				var toolBarButtonTarget = VerifyToolBarButtonTarget();
				return toolBarButtonTarget.Style;
			}
		}
		
		/// <summary>
		/// Gets the text of the button.
		/// </summary>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Basic) ]
		public virtual string Text
		{
			get
			{
				var toolBarButtonTarget = VerifyToolBarButtonTarget();
				return toolBarButtonTarget.Text;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control, or the checkbox corresponding to the control, is visible.
		/// </summary>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual bool Visible
		{
			get
			{
				var toolBarButtonTarget = VerifyToolBarButtonTarget();
				return toolBarButtonTarget.Visible;
			}
			set
			{
				var toolBarButtonTarget = VerifyToolBarButtonTarget();
				toolBarButtonTarget.Visible = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="T:RaltaRix.Adapters.Targets.IToolBarButtonTarget"/> on which this adapter is based.
		/// </summary>
		/// <value>The <see cref="T:RaltaRix.Adapters.Targets.IToolBarButtonTarget"/> on which this adapter is based.</value>
		[ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Developer) ]
		protected virtual IToolBarButtonTarget ToolBarButtonTarget => Target as IToolBarButtonTarget;

        ///<summary>
        /// Determines whether the control is a zombie.
        ///</summary>
        [ Browsable(false), MemberVisibility(MemberVisibilityLevel.Developer) ]
        public bool IsZombie => mIsZombie;

        /// <summary>
        /// Gets or sets whether to determine the match on this control by a match key.
        /// </summary>
        /// <value><strong>true</strong> to determine the match on the control by a match key; otherwise, <strong>false</strong>.</value>
        [ ReadOnly(true), MemberVisibility(MemberVisibilityLevel.Developer) ]
        public override bool UseKeys
        {
            // Always false. The setter discards the value, so key matching can never be switched
            // on for a toolbar button.
            get { return false;}
            set { }
        }

        /// <summary>
        /// Gets or sets a value used to determine how the control will identify itself in conjunction with <see cref="MatchControl.UseKeys"/>.
        /// </summary>
        /// <value>A <see cref="T:Torrovio.RaltaRix.UseKeysOrQuery"/> enumerator value representing the way in which the control will identify itself in conjunction with <see cref="MatchControl.UseKeys"/>.</value>
        [ Browsable(false), ExtendedMetadata(true), MemberVisibility(MemberVisibilityLevel.Developer) ]
        public override UseKeysOrQuery UseKeysOrQuery
        {
            // Always None, the default. The setter discards the value.
            get { return UseKeysOrQuery.None; }
            set { }
        }

		/// <summary>
		/// Simulates a button click on the matched ToolBarButton control.
		/// </summary>
		public virtual void PerformClick()
		{
			var toolBarButtonTarget = VerifyToolBarButtonTarget();
			toolBarButtonTarget.PerformClick();
		}

        /// <summary>
        /// Occurs when the matched ToolBarButton is clicked.
        /// </summary>
        [ ExpeditorPropertyDefinition("Click", ValueSetTechnique.Method, "PerformClick") ]
        public event EventHandler Click
        {
            add => AddEventHandler(ClickEvent, value);
            remove => RemoveEventHandler(ClickEvent, value);
        }

        /// <summary>
        /// Occurs before the matched ToolBarButton is clicked.
        /// </summary>
		public event CancelEventHandler Clicking
		{
			add => AddEventHandler(ClickingEvent, value);
			remove => RemoveEventHandler(ClickingEvent, value);
		}

		/// <summary>
		/// Occurs when <see cref="Enabled"/> has changed.
		/// </summary>
		[ ExpeditorPropertyDefinition("Enabled", ValueSource.Property, "Enabled", ValueSetTechnique.Property, "Enabled") ]
        public event EventHandler EnabledChanged
        {
            add => AddEventHandler(EnabledChangedEvent, value);
            remove => RemoveEventHandler(EnabledChangedEvent, value);
        }

        /// <summary>
        /// Attaches this control to the specified target if it is a match.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>true if the specified target is a match; otherwise, false.</returns>
		public override bool Attach(ITarget target)
		{
			// Only a zombie or a not-yet-created instance can attach. A created, live instance
			// returns false without testing the match.
			if (IsZombie || !IsCreated)
			{
				if (IsMatch(target))
				{
					ToolBarButton zombieControl = null;

					var isZombieControlFound = false;

					// Reviving a zombie clears the flag before attaching, and this path skips
					// OnCreated because it already ran for the first attach.
					if (IsZombie)
					{
						mIsZombie = false;
						isZombieControlFound = true;
						zombieControl = this;

						Diagnostic.TraceVerbose(TraceCategory.KEYS, Adapter,
							this,
							$"Attach - Zombie - Adapter: {Adapter.Name}, Control: {Name}, Target: {target}, Key: {zombieControl.Key}");
					}
					else if (Target == null)
					{
						// A never-created instance with no target is attached in place.
						zombieControl = this;

						Diagnostic.TraceVerbose(TraceCategory.KEYS, Adapter,
							this,
							$"Attach - Current Instance - Adapter: {Adapter.Name}, Control: {Name}, Target: {target}, Key: {zombieControl.Key}");
					}

					// Reached only when the instance is neither created nor a zombie but still
					// holds a target. That state is refused with an exception.
					if (zombieControl == null)
						throw new BaseApplicationException("MenuItem has a target but is not a zombie.");

					// This pattern ensures that we only have one layer of attach/detaching in the attach call.
					zombieControl.AttachTarget(target);
					zombieControl.AttachControls(target);

					// OnCreated runs only on the first attach of an instance, never on a revival.
					if (!isZombieControlFound)
						zombieControl.OnCreated(EventArgs.Empty);

					Diagnostic.TraceInfo(TraceCategory.ADAPTERS, Adapter, this,
										 $"Control is matched. Target: {target}, ParentTarget: {(Parent != null && Parent.Target != null ? Parent.Target.ToString() : "null")}");

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Attaches itself to the target.
		/// </summary>
		/// <param name="target">The target.</param>
		protected override void AttachTarget(ITarget target)
        {
			base.AttachTarget(target);

			// These hooks are added on every attach, regardless of subscribers, so target Click,
			// Clicking and EnabledChanged always reach this control while it is attached.
			ToolBarButtonTarget.Click += OnClick;
	        ToolBarButtonTarget.Clicking += OnClicking;
			ToolBarButtonTarget.EnabledChanged += OnEnabledChanged;
        }

		/// <summary>
		/// Detaches itself from the target.
		/// </summary>
		protected override void DetachTarget()
		{
            // Without a target, neither the handlers nor the base detach are touched.
            if (ToolBarButtonTarget != null)
            {
                ToolBarButtonTarget.Click -= OnClick;
                ToolBarButtonTarget.Clicking -= OnClicking;
                ToolBarButtonTarget.EnabledChanged -= OnEnabledChanged;

                base.DetachTarget();
            }
		}

        /// <summary>
        /// Detaches this adapter control from the element on which it is based, and optionally destroys the adapter control.
        /// </summary>
        public override void Detach()
        {
            // This overload never makes a zombie. It always goes through the destroying detach.
            Detach(false, true);
        }

		/// <summary>
		/// Detaches this adapter control from the element on which it is based, and optionally destroys the adapter control.
		/// </summary>
		/// <param name="isZombie">Designates whether the control instance is treated as a zombie in place of destroying it.</param>
		/// <param name="destroyControl">
		/// <strong>true</strong> to destroy the adapter control; otherwise, <strong>false</strong>.
		/// </param>        
		[ MemberVisibility(MemberVisibilityLevel.Developer) ]
		public void Detach(bool isZombie, bool destroyControl)
        {
			// A zombie is kept only when an adapter exists and is not stopping. While stopping, or
			// without an adapter, the control is fully detached whatever isZombie says.
			if ((Adapter != null && !Adapter.IsStopping) && isZombie)
			{
				// Ensure that we take around a reference to the target that isn't actually detached.
				DetachTarget();

				// base.Detach is not called on this path, so the control is not destroyed, and
				// Attach can pick it up again.
				mIsZombie = true;

				return;
			}

            base.Detach(destroyControl);

				// The zombie flag is cleared after a full detach, so Attach treats the instance as
				// not a zombie from then on.
				mIsZombie = false;
        }

		/// <summary>
		/// An event delegate to handle Click events from the ToolBarButtonTarget.
		/// </summary>
		/// <param name="sender">The object that triggered the event.</param>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnClick(object sender, EventArgs e)
		{
			// Click is raised asynchronously.
			FireEventAsynchronously(ClickEvent, e);
		}

		/// <summary>
		/// An event delegate to handle Clicking events from the ToolBarButtonTarget.
		/// </summary>
		/// <param name="sender">The object that triggered the event.</param>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnClicking(object sender, CancelEventArgs e)
		{
			// Clicking is raised with FireEvent rather than asynchronously, so any Cancel set by
			// subscribers is already on the args object when this returns.
			FireEvent(ClickingEvent, e);
		}

		/// <summary>
		/// An event delegate to handle EnableChanged events from the ToolBarButtonTarget.
		/// </summary>
		/// <param name="sender">The object that triggered the event.</param>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnEnabledChanged(object sender, EventArgs e)
		{
			// EnabledChanged is raised asynchronously.
			FireEventAsynchronously(EnabledChangedEvent, e);
		}

		/// <summary>
		/// Verifies that the target is not null and implements the <see cref="IToolBarButtonTarget"/> interface.
		/// </summary>
		/// <returns>The target as an <see cref="IToolBarButtonTarget"/>.</returns>
		protected IToolBarButtonTarget VerifyToolBarButtonTarget()
		{
			return VerifyTarget() as IToolBarButtonTarget;
		}

		/// <summary>
		/// Gets the type of the allowed interface.
		/// </summary>
		/// <returns><see cref="IToolBarButtonTarget"/>.</returns>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IToolBarButtonTarget);
		}
	}
}
