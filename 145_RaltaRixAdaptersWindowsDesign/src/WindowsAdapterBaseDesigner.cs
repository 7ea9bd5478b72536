/*
 * Design-time host logic for a Windows adapter. Initialize checks that the component is an
 * IWindowsAdapter and fetches the designer host and UI services. It then builds the interrogation
 * service and registers it under three service types, loads the target factory configuration
 * cache, and only after that load succeeds registers itself as the factory and translator
 * configuration service. During interrogation, GetDesignerAtPoint maps a screen point to a
 * top-level window designer. TryGetOrCreateControl finds a designer by control ID, or by window
 * handle, and returns the unique ID of a new or existing control. The search members pass through
 * to the static TargetFactoryConfigurationCache and turn any failure into a published exception
 * and a null result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using RaltaRix;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Design;
using RaltaRix.Services;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Design;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Design
{
	public class WindowsAdapterBaseDesigner : AdapterDesigner,
											  IInterrogationTargetProvider,
											  ITargetFactoryConfigurationService,
											  ITranslatorConfigurationService,
											  IWindowsControlInterrogator
	{
		private const string XRAY_DESIGN_ASSEMBLY = "Torrovio.Xray.Design.dll";
		private const string XRAY_TAB_TYPE_NAME = "Torrovio.Xray.Design.AdapterDesignerTab.WpfTabWrapper";
		private const string XRAY_TAB_TITLE_PROPERTY_NAME = "TAB_TITLE";
		private const string INTERROGATION_MODE_DEFAULT = "Default";

		private InterrogationService mInterrogationService;
		private IWindowsAdapter mAdapter;
		private IDesignerHost mDesignerHost;
		private IExtendedUIService mUIService;

		#region Overrides - AdapterDesigner

		protected override object GetView()
		{
			throw new NotImplementedException("Legacy adapter designer view no longer supported.");
		}

		#endregion

		#region Overrides - Component

		/// <summary>
		/// The adapter cast comes before base.Initialize, so a wrong component type fails before
		/// any base setup runs. Service registration order matters: the configuration services are
		/// added only after the cache dialog reports no exception, and a failed load aborts
		/// initialization with an ApplicationException that wraps the dialog's exception.
		/// </summary>
		public override void Initialize(IComponent component)
		{
			this.mAdapter = component as IWindowsAdapter;
			if (this.mAdapter == null)
				throw new NotSupportedException("The WindowsAdapterDesigner can only support classes that implement IWindowsAdapter.");

			base.Initialize(component);

			this.mDesignerHost = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (this.mDesignerHost == null)
				throw new ServiceNotAvailableException(typeof(IDesignerHost));

			this.mUIService = this.GetService(typeof(IExtendedUIService)) as IExtendedUIService;
			if (this.mUIService == null)
				throw new ServiceNotAvailableException(typeof(System.Windows.Forms.Design.IUIService));

			// CreateInterrogationService is virtual, so subclasses can supply another
			// InterrogationService; whatever it returns is registered under all three
			// interrogation-related service types.
			this.mInterrogationService = this.CreateInterrogationService();

			this.AddService(typeof(RaltaRix.Design.IInterrogationService), this.mInterrogationService);
			this.AddService(typeof(IInterrogationUIService), this.mInterrogationService);
			this.AddService(typeof(IControlCreationErrorService), this.mInterrogationService);
			this.AddService(typeof(IWindowsControlInterrogator), this);

			// The false argument and GenerateAndLoadCache are used here, while OnRefreshCache
			// passes true and calls RefreshCache; both build the dialog over the adapter's own
			// ServiceContainer.
			TargetFactoryConfigurationCacheDialog dlg = new TargetFactoryConfigurationCacheDialog(this.mAdapter.ServiceContainer, false);
			dlg.GenerateAndLoadCache(this.mUIService);
			if (dlg.Exception != null)
				throw new System.ApplicationException("Unable to initialize target factory configuration cache.", dlg.Exception);

			this.AddService(typeof(ITargetFactoryConfigurationService), this);
			this.AddService(typeof(ITranslatorConfigurationService), this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.mInterrogationService != null)
				{
					/* The interrogation service should have been disposed by now, but handle the case where designer dies before it at the end */
					this.mInterrogationService.Dispose();
					// Clearing the field makes a second Dispose(true) call skip the service
					// instead of disposing it again.
					this.mInterrogationService = null;
				}
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Overrides - ControlDesigner

		protected virtual InterrogationService CreateInterrogationService()
		{
			return new WindowsInterrogationService(this.mAdapter, this);
		}

		protected override void AddVerbs(IList<DesignerVerb> verbs)
		{
			base.AddVerbs(verbs);
			// Both verbs are added after the base verbs, so they appear after the inherited ones.
			verbs.Add(new DesignerVerb("Test Methods", this.OnTestMethods));
			verbs.Add(new DesignerVerb("Refresh Cache", this.OnRefreshCache));
		}

		private void OnTestMethods(object sender, EventArgs e)
		{
			// The using block disposes the form once the modal dialog returns.
			using (TestMethodsForm testMethodsForm = new TestMethodsForm(this.mAdapter))
			{
				this.UIService.ShowDialog(testMethodsForm);
			}
		}

		protected void OnRefreshCache(object sender, EventArgs args)
		{
			TargetFactoryConfigurationCacheDialog dlg = new TargetFactoryConfigurationCacheDialog(this.mAdapter.ServiceContainer, true);
			dlg.RefreshCache(this.mUIService);
		}

		protected IUIService UIService
		{
			get { return this.mUIService; }
		}

		#endregion

		#region Interrogation Support

		/// <summary>
		/// Finds the interrogation designer under a screen point and returns null when nothing is
		/// found. It first asks for the desktop's direct child window at the point. If the adapter
		/// has no IWindow for that handle, it takes the deepest window at the point and walks
		/// Parent up to the root IWindow. The designer of that top-level window then resolves the
		/// exact designer itself through its own GetDesignerAtPoint, using the same point and mode.
		/// </summary>
		public virtual IInterrogationTargetDesigner GetDesignerAtPoint(System.Drawing.Point point, string mode)
		{
			IInterrogationTargetDesigner designer = null;

			POINT screenPoint = point.ToPOINT();
			IntPtr desktopHwnd = User.GetDesktopWindow();
			// Skip invisible, disabled and transparent child windows
			IntPtr hwnd = UserEx.ChildWindowFromPointEx(desktopHwnd, screenPoint, 7);
			// A zero handle, or the desktop itself, means no application window is under the
			// point, so null is returned.
			if (hwnd != IntPtr.Zero && hwnd != desktopHwnd)
			{
				IWindow window = this.mAdapter.GetWindow(hwnd);
				if (window == null)
				{
					hwnd = UserEx.WindowFromPoint(screenPoint);
					window = this.mAdapter.GetWindow(hwnd);
					while (window != null && window.Parent != null)
					{
						window = window.Parent;
					}
				}

				if (window != null)
				{
					designer = TargetDesignerContainer.GetDesigner(window) as IInterrogationTargetDesigner;
					if (designer != null)
						designer = designer.GetDesignerAtPoint(point, mode);
				}
			}

			return designer;
		}

		/// <summary>
		/// Returns true with compId set when a designer is found. compNewlyCreated is true only
		/// when a new control was created, and false when the designer already had one attached.
		/// </summary>
		public virtual bool TryGetOrCreateControl( RaltaRix.Design.CreateControlArgs args, out RaltaRix.Design.ComponentIdentity compId, out bool compNewlyCreated)
		{
			string methodName = "WindowsAdapterBaseDesigner.TryGetOrCreateControl";
			
			compId = null;
			compNewlyCreated = false;

			RaltaRix.Adapters.Design.IInterrogationTargetDesigner designerForControl = null;
			
			// Lookup by ID needs the concrete WindowsAdapter for its AutopilotInfoProvider; any
			// other IWindowsAdapter goes straight to the handle fallback.
			WindowsAdapter winAdapter = this.mAdapter as WindowsAdapter;
			if (winAdapter != null)
			{
				try
				{
					// Any failure here, including a failed cast to ITarget, leaves
					// designerForControl null, so the handle fallback below still gets a chance.
					var targetById = (ITarget)winAdapter.AutopilotInfoProvider.GetTargetById(args.Id);
					designerForControl = TargetDesignerContainer.GetDesigner(targetById) as RaltaRix.Adapters.Design.IInterrogationTargetDesigner;
				}
				catch (UriMissingException ex)
				{
					Diagnostic.TraceError(TraceCategory.ADAPTERS, 
						$"{methodName} Unexpectedly failed to get designer for control {args.ControlName} from ID {args.Id}. Message: {ex.Message}");
				}
				catch (UriForNativeControlException)
				{
					// This is expected. we'll fall through and try getting by hwnd
				}
				catch (System.Exception ex)
				{
					Diagnostic.PublishException(ex);
				}
			}

			// The handle fallback runs only when the ID lookup gave nothing and the caller
			// supplied a non-zero ControlHwnd.
			if (designerForControl == null && args.ControlHwnd != IntPtr.Zero)
			{
				designerForControl = GetDesignerAtHwnd(args.ControlHwnd, args.ControlName);
			}
			
			if (designerForControl == null)
			{
				Diagnostic.TraceError(TraceCategory.ADAPTERS, methodName + " Failed to get designer for control " + args.ControlName + ".");
				return false;
			}

			Diagnostic.TraceInfo(TraceCategory.ADAPTERS, 
							 $"{methodName} Successfully got designer for control:{args.ControlName} designer:{designerForControl.GetType().Name}");

			// If the designer's target already has a control, its existing unique ID is returned
			// and no second control is created.
			if (designerForControl.Target?.Control != null)
			{
				compId = RaltaRix.Design.ExtendedProperty.GetUniqueId(designerForControl.Target.Control);
				Diagnostic.TraceInfo(TraceCategory.ADAPTERS, 
								 $"{methodName} Designer is already attached, returning compId:{compId} of attached control");

				return true;
			}

			// The requested name goes through the designer's UpdateUniqueName first, so the
			// created control may get a name that differs from args.ControlName.
			var controlName = designerForControl.UpdateUniqueName(args.ControlName);
			var control = designerForControl.CreateControl(controlName);
			if (control == null)
			{
				Diagnostic.TraceInfo(TraceCategory.ADAPTERS, methodName + " Designer failed to create control");
				return false;
			}

			compId = RaltaRix.Design.ExtendedProperty.GetUniqueId(control);
			compNewlyCreated = true;

			return true;
		}

		/// <summary>
		/// Returns null when the adapter has no IWindow for the handle or the window has no
		/// interrogation designer. Handles are logged as 8 hex digits; for example, 0x1A2B is
		/// written as 00001A2B.
		/// </summary>
		private IInterrogationTargetDesigner GetDesignerAtHwnd(IntPtr controlHwnd, string controlName)
		{
			string methodName = "WindowsAdapterBaseDesigner.GetDesignerAtHwnd";
			IInterrogationTargetDesigner designer;
			IWindow window = this.mAdapter.GetWindow(controlHwnd);
			if (window == null)
			{
				Diagnostic.TraceError(TraceCategory.ADAPTERS, 
					$"{methodName}: Unable to get window for control {controlName} at hwnd {controlHwnd.ToString("X8")}");
				return null;
			}

			designer = TargetDesignerContainer.GetDesigner(window) as IInterrogationTargetDesigner;
			if (designer != null)
				Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, methodName + ": Found designer. Type: " + designer.GetType().Name);
			else
				Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{methodName}: No designer found for control hwnd {controlHwnd.ToString("X8")}");

			return designer;
		}

		/// <summary>
		/// Searches the configuration cache for interrogation data matching the specified window
		/// string properties.
		/// </summary>
		/// <param name="moduleName">The module name to search for.</param>
		/// <param name="version">The minimum version of the module to search.</param>
		/// <returns>A list of interrogation data config objects.</returns>
		public IList<RaltaRix.Adapters.ITargetFactoryConfigurationData> SearchFactories(string moduleName, Version version)
		{
			// Callers must handle a null result: any exception from the cache is published and
			// swallowed.
			try
			{
				return TargetFactoryConfigurationCache.SearchFactories(moduleName, version);
			}
			catch (Exception ex)
			{
				RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
				return null;
			}
		}

		/// <summary>
		/// Returns all available factory configurations in caches.
		/// </summary>
		public IList<RaltaRix.Adapters.ITargetFactoryConfigurationData> AllFactories
		{
			get
			{
				try
				{
					// Like the search methods, this getter returns null rather than throwing when
					// the cache fails.
					return TargetFactoryConfigurationCache.AllFactories;
				}
				catch (Exception ex)
				{
					RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
					return null;
				}
			}
		}

		/// <summary>
		/// Searches the configuration cache for translator data matching the specified type
		/// and factory GUID.
		/// </summary>
		/// <param name="type">The type of translator to search for.</param>
		/// <param name="factory">The target factory that this adapter will be used to translate.</param>
		/// <returns>A list of translator data config objects.</returns>
		public IList<RaltaRix.Adapters.ITranslatorData> SearchTranslators(string type, RaltaRix.Adapters.ITargetFactory factory)
		{
			try
			{
				// Exceptions are published and turned into a null return, as in SearchFactories.
				return TargetFactoryConfigurationCache.SearchTranslators(type, factory);
			}
			catch (Exception ex)
			{
				RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
				return null;
			}
		}
		#endregion
	}
}
