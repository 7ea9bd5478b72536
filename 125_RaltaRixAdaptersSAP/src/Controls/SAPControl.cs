/*
 * Keeps SAP controls alive through a session update instead of dropping them. When Detach runs
 * while the owning SapForm reports SessionUpdating and still has a target, the control only raises
 * ControlUpdating and marks itself a zombie. CanMatch stays true for a zombie, so the next Attach
 * revives it on the new target: it releases the old target and raises ControlUpdated. Rematch and
 * VerifyTarget first block on the form's WaitForSessionUpdated so they never run mid-update. Many
 * inherited actions, events and layout properties are overridden as no-ops, empty event accessors
 * or read-only pass-throughs, and are hidden from the designer.
 */
using RaltaRix.Adapters.SAP.Targets;
using RaltaRix.ApplicationFramework;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using Torrovio;
using Torrovio.Exceptions;
using Torrovio.RaltaRix;
using System;
using System.ComponentModel;

namespace RaltaRix.Adapters.SAP.Controls
{
	public class SapControl : Adapters.Controls.Control, ISapControl
	{
		#region Members and Events

		/// <summary>
		/// Key objects for the base AddEventHandler/RemoveEventHandler store; each static instance
		/// identifies one event across all SapControl instances.
		/// </summary>
		[EventName("ControlUpdating")]		
		protected static readonly object ControlUpdatingEvent = new object();

		[EventName("ControlUpdated")]		
		protected static readonly object ControlUpdatedEvent = new object();		
		
		/// <summary>
		/// Raised asynchronously from Detach when the control turns zombie because its form's
		/// session is updating.
		/// </summary>
		public event EventHandler ControlUpdating
		{
			add
			{
				AddEventHandler(ControlUpdatingEvent, value);
			}
			remove
			{
				RemoveEventHandler(ControlUpdatingEvent, value);
			}
		}

		/// <summary>
		/// Raised asynchronously from Attach when a zombie is revived on a new target.
		/// </summary>
		public event EventHandler ControlUpdated
		{
			add
			{
				AddEventHandler(ControlUpdatedEvent, value);
			}
			remove
			{
				RemoveEventHandler(ControlUpdatedEvent, value);
			}
		}		

		/// <summary>
		/// Cache filled by the SapForm getter; stays null until an ancestor SapForm is found.
		/// </summary>
		protected SapForm mSapForm = null;		
		/// <summary>
		/// Set by Detach during a session update; cleared by Attach on revival or by a full Detach.
		/// </summary>
		protected bool mIsZombie = false;		

		#endregion

		#region Public Properties and Impl

		[ReadOnly(true)]
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override bool UseKeys
		{
			// Always false, and the setter discards the value, so key use cannot be turned on for
			// these controls.
			get { return false; }
			set { }
		}

		[Browsable(false)]
		[ExtendedMetadataAttribute(true)]
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override UseKeysOrQuery UseKeysOrQuery
		{
			// Always reports UseKeys; assignments are ignored.
			get { return UseKeysOrQuery.UseKeys; }
			set { }
		}		

		public SapForm SapForm
		{
			get
			{
				// If it's not set, try to find it.
				if(mSapForm == null) 
				{
					// Look through our parents for one that is a SapForm
					IControl parent;
					// Walks up from the direct parent and stops at the nearest SapForm ancestor;
					// when there is none the field stays null and the walk repeats on every call.
					for(parent = Parent; parent != null; parent = parent.Parent)
					{
						if(parent is SapForm)
						{
							mSapForm = (SapForm)parent;
							break;
						}
					}
				}

				return mSapForm;				
			}
		}

		[Browsable(false)]
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public bool IsZombie
		{
			get { return mIsZombie; }
		}

		[Browsable(false)]
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override bool CanMatch
		{
			// A control may be matched when it has never had a target or when it is a zombie
			// waiting to be revived; an attached live control is not a candidate.
			get { return ((Target == null) || IsZombie); }
		}

		/// <summary>
		/// Runs after this control attaches: each child is matched against the new container
		/// target, and a child that fails to match and is a zombie SapControl is detached rather
		/// than left waiting. Children that are live or are not SAP controls are left as they are.
		/// Does nothing when the target does not provide child targets.
		/// </summary>
		protected override void AttachControls(ITarget target)
		{			
			var containerTarget = target as ITargetProvider;
			
			if (containerTarget != null)
			{
				foreach (IControl control in Controls)
				{
					// If it doesn't match now, but it was a sap control, 
					// we need to Detach it
					if(!MatchingService.MatchControl(control, containerTarget, false))
					{
						if (control is ISapControl sapControl)
						{
							if(sapControl.IsZombie)
								control.Detach();
						}
					}
				}
			}
		}

		/// <summary>
		/// Attaches only a control that is not yet created or is a zombie, and only if IsMatch
		/// accepts the target; otherwise returns false. A fresh control takes the normal path and
		/// gets OnCreated; a revived zombie drops its old target, raises ControlUpdated and skips
		/// OnCreated, because its Detach never ran the base detach.
		/// </summary>
		public override bool Attach(ITarget target)
		{
			if(IsZombie || !IsCreated)
			{
				if(IsMatch(target))
				{
					SapControl sapControl = null;
					bool waitForSessionUpdate = false;

					// IF the target is null we are a new instance
					if(Target == null)
					{
						// We are not a zombie, therefore, just attach as usual
						sapControl = this;
						Diagnostic.TraceVerbose(TraceCategory.KEYS, Adapter, this, String.Format("Attach - Current Instance - Adapter: {0}, Control: {1}, Target: {2}, Key: {3}",
							Adapter.Name, Name, target, sapControl.Key));
					}
					// ELSE we are a zombie
					else if(IsZombie)
					{
						// Cleared before reattaching so IsZombie and CanMatch report a live
						// control from here on.
						mIsZombie = false;
						waitForSessionUpdate = true;
	
						// Since we are coming back, FireEventAsync lets HA's know it's done. Of
						// course, if that Control doesn't exist anymore they will run for some timeout.
						DetachTarget();
						sapControl = this;						
						FireEventAsynchronously(ControlUpdatedEvent, EventArgs.Empty);						
						Diagnostic.TraceVerbose(TraceCategory.KEYS, Adapter, this, String.Format("Attach - Zombie - Adapter: {0}, Control: {1}, Target: {2}, Key: {3}",
							Adapter.Name, Name, target, sapControl.Key));
					}

					// Reached when Target is set but the control is not a zombie (not created yet
					// still holding a target); neither branch above assigns sapControl, so Attach
					// throws.
					if(sapControl == null)
						throw new BaseApplicationException("Null Control.");

					// Run the full on attach logic.
					sapControl.AttachTarget(target);					

					// Must follow AttachTarget so child matching runs against the new target.
					sapControl.AttachControls(target);

					if(!waitForSessionUpdate)
						sapControl.OnCreated(EventArgs.Empty);

					Diagnostic.TraceInfo(TraceCategory.ADAPTERS, Adapter, this, 					
						String.Format("Control is matched. Target: {0}, ParentTarget: {1}", target, Parent == null || Parent.Target == null ? "null" : Parent.Target.ToString()));

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Becomes a zombie instead of detaching only while the adapter is running and the owning
		/// form is mid session update with a target; the base detach is skipped so the control
		/// keeps its target and state for Attach to revive. In every other case, including no form
		/// or a stopping adapter, it detaches fully and clears any zombie flag.
		/// </summary>
		public override void Detach()
		{
			// If we are supposed to be zombies, become one
			if(Adapter != null && 
				!Adapter.IsStopping && 
				SapForm != null && SapForm.SessionUpdating && SapForm.Target != null)
			{
				FireEventAsynchronously(ControlUpdatingEvent, EventArgs.Empty);
				mIsZombie = true;
				Diagnostic.TraceInfo(TraceCategory.ADAPTERS, Adapter, this,
					String.Format("Detach() - Control is now a Zombie. Target: {0}, ParentTarget: {1}", Target, Parent == null || Parent.Target == null ? "null" : Parent.Target.ToString()));
			}
			else
			{
				base.Detach();
				mIsZombie = false;
			}
		}

		public override void Rematch()
		{
			// Wait for our form to finish updating first.
			WaitForSessionUpdated();

			base.Rematch();
		}		

		#endregion

		#region Protected Properties and Impl		

		protected override ITarget VerifyTarget(bool verifyEnabled)
		{						
			// Wait for our form to finish updating first.
			WaitForSessionUpdated();

			return base.VerifyTarget(verifyEnabled);
		}

		/// <summary>
		/// Adds nothing to the base value.
		/// </summary>
		public override bool IsCreated
		{
			get
			{				
				return base.IsCreated;
			}
		}

		/// <summary>
		/// Blocks up to the form's timeout and lets its exception propagate when the update does
		/// not finish; returns at once when no ancestor SapForm exists.
		/// </summary>
		protected virtual void WaitForSessionUpdated()
		{
			// It's possible that our form never had a session (we are likely a popup dialog)
			// If so, just give up. We are good to go
			if(SapForm != null)
			{
				SapForm.WaitForSessionUpdated();
			}
		}


		#endregion

		#region Hidden Methods From the Control Base

		/// <summary>
		/// These hidden overrides make show, hide and synchronous click actions do nothing on SAP
		/// controls.
		/// </summary>
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void Hide()
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void Show()
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousClick()
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousClick(int timeout)
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousDoubleClick(int x, int y, int timeout)
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousDoubleClick(int timeout)
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousDoubleClick(int x, int y)
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousDoubleClick()
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousRightClick(int x, int y, int timeout)
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousRightClick(int timeout)
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousRightClick(int x, int y)
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousRightClick()
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousClick(int x, int y)
		{			
		}
	
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public override void PerformSynchronousClick(int x, int y, int timeout)
		{			
		}

		#endregion

		#region Hidden Events From IComponent

		/// <summary>
		/// The new event accessors discard every subscription, so handlers added through a
		/// SapControl reference are never stored or called; code holding the control as its base
		/// type still reaches the inherited events.
		/// </summary>
		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public new event EventHandler EnabledChanged
		{
			add { }
			remove { }
		}

		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public new event EventHandler VisibleChanged
		{
			add { }
			remove { }
		}

		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public new event EventHandler Shown
		{
			add { }
			remove { }
		}

		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public new event EventHandler Hidden
		{
			add { }
			remove { }
		}

		#endregion

		#region Hidden Events From Adapters.Control

		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public new event EventHandler TextChanged
		{
			add { }
			remove { }
		}

		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public new event EventHandler<CutCopyPasteEventArgs> Copy
		{
			add { }
			remove { }
		}

		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public new event EventHandler<CutCopyPasteEventArgs> Cut
		{
			add { }
			remove { }
		}

		[MemberVisibilityAttribute(MemberVisibilityLevel.Hidden)]
		public new event EventHandler<CutCopyPasteEventArgs> Paste
		{
			add { }
			remove { }
		}

		#endregion

		#region Hidden Properties on Control Base

		/// <summary>
		/// Getter-only overrides pass the base value through; the attributes keep these layout
		/// properties out of the property grid and designer serialization while leaving them
		/// visible on the class.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibilityAttribute(MemberVisibilityLevel.VisibleOnClass)]
		public override bool Visible
		{
			get { return base.Visible; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]	
		[MemberVisibilityAttribute(MemberVisibilityLevel.VisibleOnClass)]
		public override int Top
		{
			get { return base.Top; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]	
		[MemberVisibilityAttribute(MemberVisibilityLevel.VisibleOnClass)]
		public override int Width
		{
			get { return base.Width; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]	
		[MemberVisibilityAttribute(MemberVisibilityLevel.VisibleOnClass)]
		public override int Height
		{
			get { return base.Height; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]	
		[MemberVisibilityAttribute(MemberVisibilityLevel.VisibleOnClass)]
		public override int Left
		{
			get { return base.Left; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]	
		[MemberVisibilityAttribute(MemberVisibilityLevel.VisibleOnClass)]
		public override System.Drawing.Size Size
		{
			get { return base.Size; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]	
		[MemberVisibilityAttribute(MemberVisibilityLevel.VisibleOnClass)]
		public override System.Drawing.Point Location
		{
			get { return base.Location; }
		}

		#endregion
	}
}
