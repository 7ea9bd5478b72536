/*
 * Provides design-time behaviour for an interrogated native window. It binds to an IWindow
 * component, offers verbs that flash the window, edit control regions and add context menu items,
 * and resolves which designer sits under a screen point. Point lookups walk the native child
 * windows in z-order, map each handle back to a known IWindow child and recurse into that child's
 * designer. The current mode and the match-rule debugger's selected control decide whether this
 * designer or a child's designer is returned. Match-rule creation always tries a class-name rule,
 * then the first identity rule that succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using RaltaRix.Adapters.Design;
using Torrovio.RaltaRix.Design.Extensions;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Control designer for window.
	/// </summary>
	public class WindowDesigner : InterrogationTargetDesigner
	{

		#region Fields

		/// <summary>
		/// Total number of inversions in one flash; Highlight runs MAX_HIGHLIGHT / 2 = 10 pairs, so
		/// the window ends in its original state.
		/// </summary>
		private const int MAX_HIGHLIGHT = 20;
		private const string HIGHLIGHT_VERB = "&Highlight";

		#endregion

		#region Private Properties

		/// <summary>
		/// Set only by Initialize; every other member dereferences it without a null check, so
		/// Initialize must run first.
		/// </summary>
		private IWindow mWindow = null;

		#endregion

		#region Public Properties

		/// <summary>
		/// The window.
		/// </summary>
		public new IWindow Window
		{
			get
			{
				return mWindow;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Initializes the designer
		/// </summary>
		public override void Initialize(System.ComponentModel.IComponent component)
		{
			// The type check runs before base.Initialize, so a component that is not an IWindow
			// throws without any base initialization taking place.
			mWindow = component as IWindow;

			if(mWindow == null)
			{
				throw new System.ApplicationException("Component does not implement IWindow.");
			}
			
			base.Initialize(component);

		}

		public override void FlashHighlight()
		{
			// Reuses the verb handler's EventHandler signature; Highlight ignores both arguments.
			Highlight(null, null);
		}

		#endregion

		#region Protected Methods

		protected override void AddVerbs(IList<DesignerVerb> verbs)
		{
			base.AddVerbs(verbs);
			this.AddWindowVerbs( verbs );
		}
		
		protected virtual void AddWindowVerbs(IList<DesignerVerb> verbs)
		{
			// The Highlight verb is offered only for a visible window, and Add Control Regions
			// additionally needs the window to be attached.
			if(this.Window.Visible)
			{
				verbs.Add(new Torrovio.RaltaRix.Design.ExtendedDesignerVerb( HIGHLIGHT_VERB, new EventHandler(Highlight)){ ShouldBeGrouped=false}.WithCategory("Debugging"));

				if( this.Window.IsAttached )
				{
					verbs.Add( new Torrovio.RaltaRix.Design.ExtendedDesignerVerb("Add Control Regions", new EventHandler(OnAddControlRegions), false, false));
				}
			}

			// Context menu editing does not depend on visibility, but it needs an attached window
			// of the concrete Window class, because the editor is handed that window.
			if( this.Window.IsAttached && this.Window is RaltaRix.Adapters.Windows.Window ) 
			{
				verbs.Add( new Torrovio.RaltaRix.Design.ExtendedDesignerVerb("Add Context Menu Items", new EventHandler(OnAddContextMenuItems), false, false));
			}
		}

		protected virtual void OnAddControlRegions(object sender, EventArgs args) 
		{
			RaltaRix.Adapters.Windows.Design.Forms.ControlRegionEditor form = new RaltaRix.Adapters.Windows.Design.Forms.ControlRegionEditor(Component as RaltaRix.Adapters.Windows.Targets.Control);
			// The editor works on the component as a Targets.Control and is shown as a dialog
			// through the interrogation UI service.
			this.InterrogationUIService.ShowDialog( form );
		}

		protected override void Invert()
		{
			// A single inversion toggles the window's appearance; Highlight calls this helper in
			// pairs to flash and restore it.
			InterrogationHelper.Invert( this.Window.Handle );
		}

		protected override bool AllowSelection(string mode)
		{
			bool result = false;
			IControl selectedControl = null;			
	
			// Decides whether this window may be selected in the given designer mode; modes other
			// than the two named ones always allow selection.
			switch (mode)
			{
				// A window is selectable here only as a sibling of the debugger's selected
				// control: either both are top level (no parent), or the selected control's parent
				// target is this window's parent.
				case "Debug Matching":
					selectedControl = this.MatchRuleDebuggerService.SelectedControl;

					if(selectedControl == null)
					{
						break;
					}
					else if(selectedControl.Parent == null)
					{
						if( this.Window.Parent != null )
						{
							break;
						}
						else
						{
							result = true;
						}
					}
					else if( selectedControl.Parent.Target != null && this.Window.Parent != null && this.Window.Parent == selectedControl.Parent.Target )
					{
						result = true;
					}
					break;
				// IsAssignableFrom is true when this designer's control type equals or derives
				// from the selected control's type. For example, a selected Control matches a
				// TreeView designer, but a selected TreeView does not match a plain window.
				case "Replace Control":
					selectedControl = this.MatchRuleDebuggerService.SelectedControl;

					if (selectedControl == null)
					{
						break;
					}
					else if (selectedControl.GetType().IsAssignableFrom(this.GetControlType()))
					{
						result = true;
					}
					break;
				default:
					result = true;
					break;
			}

			return result;
		}

		/// <summary>
		/// Gets the designer for the matching control at a specified Point
		/// </summary>
		/// <param name="point">The Point in screen coordinates</param>
		/// <param name="mode">The current designer mode</param>
		/// <returns>The designer for the matching control or null if no match is found</returns>
		public override IInterrogationTargetDesigner GetDesignerAtPoint(Point point, string mode)
		{
			IInterrogationTargetDesigner result = null;
			// Each mode chooses whether this designer or the deepest child designer under the
			// point wins, recursing through each child's own GetDesignerAtPoint.
			switch(mode)
			{
				// This window is returned when it is a sibling of the selected control (same rule
				// as AllowSelection); otherwise the search descends into the child under the
				// point. With no selected control, the result is null.
				case  "Debug Matching":

					IControl lastSelectedControl = this.MatchRuleDebuggerService.SelectedControl;

					if(lastSelectedControl != null)
					{
						if( lastSelectedControl.Parent == null )
						{
							if( this.Window.Parent == null )
							{
								result = this;
							}
						}
						else if( lastSelectedControl.Parent.Target != null && this.Window.Parent != null && this.Window.Parent == lastSelectedControl.Parent.Target )
						{
							result = this;
						}

						if( result == null )
						{
							result = GetChildDesignerAtPoint( point );
							if( result != null )
							{
								result = result.GetDesignerAtPoint( point, mode );
							}
						}
					}

					break;
				case  "Replace Control":

					// The deepest matching child wins; this window is the fallback only if its
					// control type can replace the selected control.
					lastSelectedControl = this.MatchRuleDebuggerService.SelectedControl;

					if(lastSelectedControl != null)
					{
						result = GetChildDesignerAtPoint( point );
						if( result != null )
						{
							result = result.GetDesignerAtPoint( point, mode );
						}

						if( result == null && lastSelectedControl.GetType().IsAssignableFrom( this.GetControlType()) )
						{
							result = this;
						}
					}

					break;
				default:
					// Default mode always returns something: the deepest child designer under the
					// point, or this designer when no child contains it.
					result = GetChildDesignerAtPoint( point );
					if( result != null )
					{
						result = result.GetDesignerAtPoint( point, mode );
					}
					else
					{
						result = this;
					}

					break;
			}

			return result;
		}
		
		protected virtual IInterrogationTargetDesigner GetChildDesignerAtPoint( Point point )
		{
			// Overridable hook so subclasses can hit-test their own child elements; the default
			// searches child windows only.
			return GetChildWindowDesignerAtPoint( point ); 
		}
		
		protected virtual IInterrogationTargetDesigner GetChildWindowDesignerAtPoint(Point point)
		{	
			IInterrogationTargetDesigner result = null;

			// The child collection is locked for both passes, so it cannot change between
			// resolving native handles and looking up designers.
			lock( this.Window.Windows.SyncRoot )
			{
				if( this.Window.Windows.Count > 0 )
				{
					// 5 = first child window, 2 = next sibling window
					IntPtr hWnd = RaltaRix.Adapters.Windows.Win32.NativeMethods.GetWindow( this.Window.Handle, 5 );
					// Native enumeration runs in z-order, top first, so the first match is the
					// topmost child under the point. Handles not present in Window.Windows are
					// skipped.
					for( ; hWnd != IntPtr.Zero; hWnd = RaltaRix.Adapters.Windows.Win32.NativeMethods.GetWindow( hWnd, 2 ) ) 
					{ 
						IWindow child = this.Window.Windows.GetWindowByHandle( hWnd );
						if( child != null && child.Visible )
						{
							if( child.ScreenRectangle.Contains( point ) )
							{
								int hitTestResult = 0;
								// The child is asked to hit-test the point with a 100 ms timeout.
								// A result of -1 means it declares itself transparent there, so
								// the search moves on to the next sibling.
								RaltaRix.Adapters.Windows.Win32.NativeMethods.SendMessageTimeout( child.Handle, RaltaRix.Adapters.Windows.Win32.NativeMethods.WM_NCHITTEST, 0, RaltaRix.Interop.External.Windows.Conversion.MakeInt( point.X, point.Y ), 0, 100, ref hitTestResult );
								if( hitTestResult != -1 )
								{
									result = this.TargetDesignerContainer.GetDesigner(child) as IInterrogationTargetDesigner;
									break;
								}
							}
						}
					}

					// If every containing child reported -1, a second pass accepts the topmost
					// visible child whose rectangle contains the point, ignoring hit testing.
					if( result == null )
					{
						hWnd = RaltaRix.Adapters.Windows.Win32.NativeMethods.GetWindow( this.Window.Handle, 5 );
						for( ; hWnd != IntPtr.Zero; hWnd = RaltaRix.Adapters.Windows.Win32.NativeMethods.GetWindow( hWnd, 2 ) ) 
						{
							IWindow child = this.Window.Windows.GetWindowByHandle( hWnd );
							if( child != null && child.Visible )
							{
								if( child.ScreenRectangle.Contains( point ) )
								{
									result = this.TargetDesignerContainer.GetDesigner(child) as IInterrogationTargetDesigner;
									break;
								}
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Depth-first search of the managed window tree for the given handle, returning the first
		/// designer found or null.
		/// </summary>
		private IInterrogationTargetDesigner FindWindowRecursive( IWindow window, IntPtr hwnd )
		{
			if( window.Handle == hwnd )
			{
				return this.TargetDesignerContainer.GetDesigner(window) as IInterrogationTargetDesigner;
			}

			foreach( IWindow child in window.Windows )
			{
				IInterrogationTargetDesigner result = FindWindowRecursive( child, hwnd );
				if( result != null )
				{
					return result;
				}
			}

			return null;
		}

		/// <summary>
		/// Creates a unique name based on the .NET control name when the window is a .NET control that has one.
		/// </summary>
		/// <returns>The unique name</returns>
		protected override string CreateUniqueName()
		{
			string winformType;
			// The .NET control name is used only when the native class name is recognised as a
			// .NET class and the name is not blank; otherwise the base naming applies.
			if( DotNetHelper.IsDotNetClassName( this.Window.WindowClassName, out winformType ) )
			{
				string controlName = DotNetHelper.GetDotNetControlName( this.Window );

				if( controlName != null && controlName.Trim() != "" )
				{
					return CreateUniqueName( controlName );
				}
				else
				{
					return base.CreateUniqueName();
				}
			}
			else
			{
				return base.CreateUniqueName();
			}
		}

		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.Control);
		}

		public override bool CreateControlMatchRules( Adapters.IMatchControl control, Adapters.ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption )
		{
			// The class-name rule is always attempted. The remaining rules are chained with
			// short-circuit ||, so only the first that succeeds is created, and |= keeps a true
			// class-name result. Example: class name false, .NET name false, control id true gives
			// true, and the window text and window type rules are never tried.
			bool matchRuleAdded = CreateClassNameMatchRule( control, provider );
			matchRuleAdded |= CreateDotNetControlNameMatchRule(control,provider) || CreateControlIdMatchRule(control, provider) || CreateWindowTextMatchRule(control, provider) || CreateWindowTypeMatchRule(control, provider);

			return matchRuleAdded;
		}

		protected virtual bool CreateDotNetControlNameMatchRule(Adapters.IMatchControl control, Adapters.ITargetProvider provider) 
		{
			bool matchRuleAdded = false;
			string winformType;

			IWindow targetWindow = control.Target as IWindow ;
			// Only windows whose class name marks them as .NET controls qualify; the rule type is
			// then created only if a non-blank control name can be read.
			if( targetWindow != null && targetWindow.WindowClassName != null &&						
				DotNetHelper.IsDotNetClassName( targetWindow.WindowClassName, out winformType ) )
			{
				// DotNetControlNameMatchRule can only be created if the control has a DotNetControlName
				string controlName = DotNetHelper.GetDotNetControlName( targetWindow );

				if( controlName != null && controlName.Trim() != "" )
				{
					matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.DotNetControlNameMatchRule ), control, provider );
				}
			}

			return matchRuleAdded;
		}

		protected virtual bool CreateControlIdMatchRule(Adapters.IMatchControl control, Adapters.ITargetProvider provider) 
		{
			bool matchRuleAdded = false;

			IWindow targetWindow = control.Target as IWindow ;
			if( targetWindow != null && targetWindow.ControlId != 0 ) 
			{
				// A control id equal to the handle value, or one on an ATL window class, is not
				// used for matching; zero ids were already excluded above.
				if( targetWindow.ControlId != targetWindow.Handle.ToInt32() && !RaltaRix.Adapters.Windows.MatchRules.ATLWindowModuleMatchRule.IsATLWindow(targetWindow.WindowClassName) ) 
				{
					matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.ControlIdMatchRule ), control, provider );
				}
			}

			return matchRuleAdded;
		}

		protected virtual bool CreateCreateSequenceMatchRule(Adapters.IMatchControl control, Adapters.ITargetProvider provider ) 
		{
			bool matchRuleAdded = false;

			IWindow targetWindow = control.Target as IWindow ;
			// A create sequence of -1 is excluded from rule creation.
			if( targetWindow != null && targetWindow.CreateSequence != -1 ) 
			{
				matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.CreateSequenceMatchRule ), control, provider );
			}

			return matchRuleAdded;
		}

		protected virtual bool CreateWindowTextMatchRule( Adapters.IMatchControl control, Adapters.ITargetProvider provider ) 
		{
			bool matchRuleAdded = false;

			IWindow targetWindow = control.Target as IWindow ;
			if( targetWindow != null )
			{
				string windowText = targetWindow.Text;
				// Blank or whitespace-only text is not used as a match criterion.
				if( windowText != null && windowText.Trim() != "" ) 
				{
					matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.WindowTextMatchRule ), control, provider );
				}
			}
			return matchRuleAdded;
		}

		protected virtual bool CreateClassNameMatchRule( Adapters.IMatchControl control, Adapters.ITargetProvider provider ) 
		{
			bool matchRuleAdded = false;

			//Class Name
			IWindow targetWindow = control.Target as IWindow ;
			// Picks one rule type by priority: .NET control type if it can be resolved, else .NET
			// class name; then AFX class name; then ATL window; else the plain class name. Exactly
			// one is attempted.
			if( targetWindow != null && targetWindow.WindowClassName != null ) 
			{
				string winformType;
				if( DotNetHelper.IsDotNetClassName( targetWindow.WindowClassName, out winformType ) ) 
				{
					if( DotNetHelper.GetDotNetControlType( targetWindow ) != null ) 
					{
						matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.DotNetControlTypeMatchRule ), control, provider );
					}
					else
					{
						matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.DotNetClassNameMatchRule ), control, provider );
					}
				}
				else if( RaltaRix.Adapters.Windows.MatchRules.AfxClassNameMatchRule.IsAfxClassName(targetWindow.WindowClassName) )
				{
					matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.AfxClassNameMatchRule ), control, provider );
				}
				else if( RaltaRix.Adapters.Windows.MatchRules.ATLWindowModuleMatchRule.IsATLWindow(targetWindow.WindowClassName) )
				{
					matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.ATLWindowModuleMatchRule ), control, provider );
				}
				else
				{
					matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.ClassNameMatchRule ), control, provider );
				}
			}
			return matchRuleAdded;
		}

		protected virtual bool CreateBaseClassNameMatchRule( Adapters.IMatchControl control, Adapters.ITargetProvider provider ) 
		{
			bool matchRuleAdded = false;

			IWindow targetWindow = control.Target as IWindow;
			// Uses RealWindowClassName instead of WindowClassName and requires it to be non-blank.
			if( targetWindow != null && targetWindow.RealWindowClassName != null && targetWindow.RealWindowClassName.Trim() != "" ) 
			{
				matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.BaseClassNameMatchRule ), control, provider );
			}

			return matchRuleAdded;

		}

		protected virtual bool CreateWindowTypeMatchRule( Adapters.IMatchControl control, Adapters.ITargetProvider provider) 
		{
			bool matchRuleAdded = false;

			IWindow targetWindow = control.Target as IWindow ;

			if(targetWindow != null ) 
			{
				// Any IWindow target qualifies, which makes this the last fallback in
				// CreateControlMatchRules.
				matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.WindowTypeMatchRule ), control, provider );
			}

			return matchRuleAdded;

		}

		protected virtual bool CreateWindowExtendedStyleMatchRule( Adapters.IMatchControl control, Adapters.ITargetProvider provider ) 
		{
			bool matchRuleAdded = false;

			IWindow targetWindow = control.Target as IWindow;
			if( targetWindow != null ) 
			{
				matchRuleAdded = this.CreateAndValidateMatchRule( typeof( RaltaRix.Adapters.Windows.MatchRules.WindowExtendedStyleMatchRule ), control, provider );
			}
			return matchRuleAdded;
		}

		protected override ITarget GetParentTarget( IControl control )
		{
			// The control argument is ignored; the parent target is always this window's parent.
			return this.Window.Parent;
		}

		protected virtual void Highlight( object sender, EventArgs args )
		{
			try
			{
				// Any exception, including a failed cast when Window is not the concrete Window
				// class, is caught below and shown as an error.
				this.Window.SetForegroundWindow();

				nint topFormHandle = ((RaltaRix.Adapters.Windows.Window)this.Window).GetTopParentForm().Handle;
				
				// Walks up the parent chain from this window and activates the first Form-type
				// window found below the top parent form. The loop stops on reaching the top
				// form's handle, so the top form itself is never activated here.
				for( RaltaRix.Adapters.Windows.Window w = (RaltaRix.Adapters.Windows.Window)this.Window; w.Handle != topFormHandle; w = (RaltaRix.Adapters.Windows.Window)w.Parent )
				{
					if( w.WindowType == Adapters.Windows.WindowType.Form )
					{
						w.Activate();
						break;
					}
				}

				// Ten pairs of inversions, each preceded by a 100 ms pause, flash the window for
				// about two seconds on the calling thread. The window is left un-inverted.
				for(int i=0;i<MAX_HIGHLIGHT / 2; i++)
				{
					System.Threading.Thread.Sleep(100);
					InterrogationHelper.Invert( this.Window.Handle );
					System.Threading.Thread.Sleep(100);
					InterrogationHelper.Invert( this.Window.Handle );
				}
			}
			catch(Exception e)
			{
				this.UIService.ShowError( e.Message );
			}
		}

		protected virtual void OnAddContextMenuItems(object sender,EventArgs args) 
		{
			// The form is initialized with the window and the UI service's dialog owner window as
			// its owner.
			RaltaRix.Adapters.Windows.Design.Forms.ContextMenuItemEditor.InitializeForm( this.Window, this.UIService.GetDialogOwnerWindow() );
		}

		#endregion

	}

}
