/*
 * Wraps a menu item target behind a control so callers can read its text, id, path, enabled and
 * checked state, click it, and receive its Click, EnabledChanged and CheckedChanged notifications.
 * The target-backed properties and PerformClick go through VerifyMenuItemTarget, which casts the
 * result of VerifyTarget. Attach either binds a fresh instance or revives a zombie. AttachTarget
 * then subscribes to the three target events, and each handler re-raises through
 * FireEventAsynchronously under its static key. Detach either turns the item into a zombie,
 * dropping only the target, or hands off to the base detach, so one wrapper can be reconnected to
 * a new target later.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls
{
	[ToolboxBitmap(typeof(System.Windows.Forms.MenuStrip))]
	public class MenuItem : MatchControl
	{
		/// <summary>
		/// Identity keys for the handler store. Only reference identity matters, and being static
		/// they are shared by every instance.
		/// </summary>
		protected static readonly object ClickEvent = new object();
		protected static readonly object EnabledChangedEvent = new object();
		protected static readonly object CheckedChangedEvent = new object();

		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual IMenuItemTarget MenuItemTarget
		{
			// Reads Target directly without verification, so it is null before attachment, after
			// the target is detached, or when the target is not an IMenuItemTarget. AttachTarget
			// and DetachTarget rely on it.
			get {return this.Target as IMenuItemTarget;}
		}

		[Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string Text
		{
			get 
			{
				IMenuItemTarget target = VerifyMenuItemTarget();
				return target.Text;
			}
		}	

		[Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int MenuItemId
		{
			get 
			{
				IMenuItemTarget target = VerifyMenuItemTarget();
				return target.MenuItemId;
			}
		}	

		[Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string Path
		{
			get 
			{
				IMenuItemTarget target = VerifyMenuItemTarget();
				return target.Path;
			}
		}		

		[Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool Enabled
		{
			get 
			{
				IMenuItemTarget target = VerifyMenuItemTarget();
				return target.Enabled;
			}
			// Writes straight through to the target. This setter raises nothing itself;
			// subscribers hear of a change only if the target fires EnabledChanged, which reaches
			// them through OnEnabledChanged.
			set 
			{
				IMenuItemTarget target = VerifyMenuItemTarget();
				target.Enabled = value;
			}
		}		

		[Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool Checked
		{
			get 
			{
				IMenuItemTarget target = VerifyMenuItemTarget();
				return target.Checked;
			}
		}
		
		/// <summary>
		/// Plain stored string backed by mFullPath. Unlike Path it is never read from the target,
		/// so it stays empty until assigned.
		/// </summary>
		[Browsable(false)]
		public virtual string FullPath
		{
			get {return mFullPath;}
			set {mFullPath = value;}
		}

        /// <summary>
        /// Set by Detach(true, ...) when zombie mode is allowed, and cleared again by Attach or by
        /// a full detach.
        /// </summary>
        protected bool mIsZombie = false;

        /// <summary>
		/// A zombie menu item means the context menu that the target was associated to, is no longer visible and therefore
		/// this control wrapper is useless until it can be reconnected to a MenuItemTarget instance.
		/// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
		public bool IsZombie
		{
			get {return mIsZombie;}
		}
	
		#region Controlling Key Usage
		/// <summary>
		/// Always reads false and drops every assignment, so key usage cannot be switched on for a
		/// menu item.
		/// </summary>
		[ReadOnly(true)] // Force it to be in the property grid and read only.
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public override bool UseKeys 
		{
			get {return false;}
			set{} // ignore it
		}

		[Browsable(false)]
		[ExtendedMetadata(true)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public override Torrovio.RaltaRix.UseKeysOrQuery UseKeysOrQuery 
		{
			// Pinned to None for the same reason as UseKeys, and assignments are dropped.
			get {return Torrovio.RaltaRix.UseKeysOrQuery.None;}
			set{} // ignore it
		}
		#endregion

		#region Methods
		
		[MemberVisibility(MemberVisibilityLevel.Normal)]
		public virtual void PerformClick()
		{
			IMenuItemTarget target = VerifyMenuItemTarget();
			target.PerformClick();
		}

        [MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual IMenuItemTarget VerifyMenuItemTarget()
		{
			// Whatever checks VerifyTarget makes happen first. The as-cast then yields null if the
			// verified target is not an IMenuItemTarget.
			return VerifyTarget() as IMenuItemTarget;
		}
		#endregion

		#region Overridden base Methods
		public override bool Attach(ITarget target)
        {
            // Only a zombie or a not-yet-created item can take a target. An already live item
            // returns false here without testing the match.
            if (this.IsZombie || !this.IsCreated)
            {
                if (this.IsMatch(target))
                {
                    MenuItem control = null;
                    bool isAlreadyCreated = false;

                    // A zombie was created before, so it is revived in place, and isAlreadyCreated
                    // stops OnCreated from being raised a second time.
                    if (this.IsZombie)
                    {
                        mIsZombie = false;
                        isAlreadyCreated = true;
                        control = this;
                        Diagnostic.TraceVerbose(TraceCategory.KEYS, this.Adapter, this, string.Format("Attach - Zombie - Adapter: {0}, Control: {1}, Target: {2}, Key: {3}", this.Adapter.Name, this.Name, target, control.Key));
                    }
                    else if (this.Target == null)
                    {
                        // A fresh instance with no target binds itself and raises OnCreated below.
                        control = this;
                        Diagnostic.TraceVerbose(TraceCategory.KEYS, this.Adapter, this, string.Format("Attach - Current Instance - Adapter: {0}, Control: {1}, Target: {2}, Key: {3}", this.Adapter.Name, this.Name, target, control.Key));
                    }

                    // Reached when the item is not a zombie but still holds a target, which this
                    // attach path refuses.
                    if (control == null)
                    {
                        throw new Torrovio.Exceptions.BaseApplicationException("MenuItem has a target but is not a zombie.");
                    }

                    // The target is bound and its events are hooked before AttachControls and
                    // OnCreated run.
                    control.AttachTarget(target);
                    control.AttachControls(target);

                    if (isAlreadyCreated == false)
                    {
                        control.OnCreated(EventArgs.Empty);
                    }

                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS, this.Adapter, this, string.Format("Control is matched. Target: {0}, ParentTarget: {1}", target, (this.Parent != null && this.Parent.Target != null ? this.Parent.Target.ToString() : "null")));
                    return true;
                }
            }
            return false;
		}

        /// <summary>
        /// The parameterless form is always a full detach that also destroys the control.
        /// </summary>
        public override void Detach()
        {
            Detach(false, true);
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
	    public void Detach(bool isZombie, bool destroyControl)
		{
            // Zombie mode needs an adapter that exists and is not stopping. Otherwise, even with
            // isZombie true, the item is fully detached and mIsZombie is cleared; for example,
            // Detach(true, false) during adapter shutdown takes the else branch.
            if (this.Adapter != null && !this.Adapter.IsStopping && isZombie)
			{
				// Only the target and its event hooks are dropped. The control itself stays in
				// place for a later Attach.
				this.DetachTarget();
				mIsZombie = true;
			}
			else 
			{
                // Call the base so that the control can its Dispose and be removed from its parent &
                // detach target, call DetachTarget, and remove events
                base.Detach(destroyControl);
				mIsZombie = false;
			}
		}		

		protected override void AttachTarget(ITarget target)
		{
			base.AttachTarget(target);

			// Hooked on every attach, whether or not any handler is registered. DetachTarget
			// removes these three, so a revived zombie holds one subscription per event.
			this.MenuItemTarget.Click += new EventHandler(OnClick);
            this.MenuItemTarget.EnabledChanged += new EventHandler(OnEnabledChanged);
            this.MenuItemTarget.CheckedChanged += new EventHandler(OnCheckedChanged);
		}
		
		protected override void DetachTarget()
		{
			// Unhooking and base.DetachTarget run only when the current target is an
			// IMenuItemTarget. Handlers are removed in the reverse of AttachTarget's order.
			if (this.MenuItemTarget != null) 
			{
                this.MenuItemTarget.CheckedChanged -= new EventHandler(OnCheckedChanged);
                this.MenuItemTarget.EnabledChanged -= new EventHandler(OnEnabledChanged);
                this.MenuItemTarget.Click -= new EventHandler(OnClick);
				base.DetachTarget();
			}
		}

        #endregion

		#region Events

		/// <summary>
		/// Forwards the target's Click to this control's Click subscribers through
		/// FireEventAsynchronously under ClickEvent. The two handlers below do the same for their
		/// own keys.
		/// </summary>
		protected virtual void OnClick(object sender, EventArgs e)
		{
			this.FireEventAsynchronously(ClickEvent, e);
		}

        protected virtual void OnEnabledChanged(object sender, EventArgs e)
        {
            this.FireEventAsynchronously(EnabledChangedEvent, e);
        }

        protected virtual void OnCheckedChanged(object sender, EventArgs e)
        {
            this.FireEventAsynchronously(CheckedChangedEvent, e);
        }

		/// <summary>
		/// The attribute pairs this event with PerformClick as its Method set technique. Adding or
		/// removing handlers only touches the base store, because AttachTarget hooks the target
		/// unconditionally.
		/// </summary>
		[ExpeditorPropertyDefinition("Click", ValueSetTechnique.Method, "PerformClick")]
		public event EventHandler Click 
		{
			add
			{

				this.AddEventHandler(ClickEvent, value);
			}
			remove 
			{

				this.RemoveEventHandler(ClickEvent, value);
			}
		}
		
		[ExpeditorPropertyDefinition("Enabled", ValueSource.Property, "Enabled", ValueSetTechnique.Property, "Enabled")]
		public event EventHandler EnabledChanged 
		{
			add
			{

				this.AddEventHandler(EnabledChangedEvent, value);
			}
			remove 
			{

				this.RemoveEventHandler(EnabledChangedEvent, value);
			}
		}
		
		/// <summary>
		/// No set technique is given, matching the read-only Checked property.
		/// </summary>
		[ExpeditorPropertyDefinition("Checked", ValueSource.Property, "Checked", ValueSetTechnique.None, "")]
		public event EventHandler CheckedChanged 
		{
			add
			{

				this.AddEventHandler(CheckedChangedEvent, value);
			}
			remove 
			{

				this.RemoveEventHandler(CheckedChangedEvent, value);
			}
		}

		#endregion

        #region Maintaining FullPath

        /// <summary>
        /// Starts empty rather than null, so FullPath returns a non-null string until a caller
        /// assigns null.
        /// </summary>
        private string mFullPath = String.Empty;

        #endregion   
	}	
}
