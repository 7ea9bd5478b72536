using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Diagnostics;
using RaltaRix;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using RaltaRix.Common.Utils;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using SHDocVw;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Microsoft HTML Target Factory Definition.
	/// </summary>
	[TargetFactory("Microsoft HTML Factory", "mshtml.dll")]
	public class MicrosoftHTMLFactory : WindowsTargetFactory, ITargetProvider, IHtmlMatchingServiceProvider
	{
		private const string IE_CLASS = "Internet Explorer_Server";
		private const string SHELL_DOCOBJECT_VIEW_CLASS = "Shell DocObject View";
		private const string INTERNET_EXPLORER_TRANSLATOR = "RaltaRix.Translators.InternetExplorer.dll";
		private const string INTERNET_EXPLORER_TRANSLATOR_V6 = "RaltaRix.Translators.InternetExplorer.v6.dll";
		private const string NATIVE_IPC = "Torrovio.Native.Remoting.dll";
		private IHtmlMatchingService mHtmlMatchingService;

		/// <summary>
		/// Disposes resources.
		/// </summary>
		/// <param name="disposing">True to destroy managed objects.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (mHtmlMatchingService != null)
				{
					((IDisposable)mHtmlMatchingService).Dispose();
					mHtmlMatchingService = null;
				}

			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns the FilesToInject.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Framework)]
		public override FileToInject[] FilesToInject
		{
			get
			{
				IWindowsModule module = Target as IWindowsModule;
				if (module != null && module.Process.Is64Bit)
				{
					if (InternetExplorerHelper.GetInternetExplorerVersion() == 10)
					{
						Diagnostic.TraceWarning(TraceCategory.WEB, (IDesignComponent)Adapter, this, 
							String.Format("MicrosoftHTMLFactory.FilesToInject: Not injecting 64-bit translator for IE version {0}", 
								InternetExplorerHelper.GetInternetExplorerVersion()));
						return null;
					}
				}
				if (FilesToInjectCache == null)
				{
					FilesToInjectCache = InternetExplorerHelper.GetInternetExplorerVersion() == 6 ?
						new FileToInject[] { new FileToInject(INTERNET_EXPLORER_TRANSLATOR_V6, true) }
					: new FileToInject[] { new FileToInject(INTERNET_EXPLORER_TRANSLATOR, true) };
				}
				return FilesToInjectCache;
			}
		}

		/// <summary>
		/// Initializes the Microsoft HTML Target Factory Definition.
		/// </summary>
		/// <param name="target">The target to initialize the TargetFactory upon.</param>
		public override void Initialize(ITarget target)
		{
			base.Initialize(target);
			Adapter.AddBuildReference(PathEx.FixAssemblyName(INTERNET_EXPLORER_TRANSLATOR, false));
			Adapter.AddBuildReference(PathEx.FixAssemblyName(INTERNET_EXPLORER_TRANSLATOR, true));
			Adapter.AddBuildReference(PathEx.FixAssemblyName(NATIVE_IPC, false));
			Adapter.AddBuildReference(PathEx.FixAssemblyName(NATIVE_IPC, true));
		}
		
		/// <summary>
		/// Creates a Target for the given target type.
		/// </summary>
		/// <param name="targetType">The type of the target</param>
		/// <param name="defaultTarget">Default unvirtualized target. Always an instance of IWindow.</param>
		/// <returns>The Target</returns>
		[MemberVisibility(MemberVisibilityLevel.Framework)]
		public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{
			ITarget returnTarget = null;
			if (targetType == typeof(IWindow) && defaultTarget is IWindow)
			{
				IWindow targetWindow = (IWindow)defaultTarget;
				string winClassName = targetWindow.WindowClassName;
				if (winClassName == IE_CLASS)
				{
					IWindow webPageVirtualTarget = (IWindow)TargetContainer.CreateTarget(typeof(InternetExplorerServerVirtualContainer));
					webPageVirtualTarget.Initialize(targetWindow.Handle);
					returnTarget = webPageVirtualTarget;
				}
				else if (winClassName == SHELL_DOCOBJECT_VIEW_CLASS)
				{
					IWindow shellDocObjectView = (IWindow)TargetContainer.CreateTarget(typeof(ShellDocObjectView));
					shellDocObjectView.Initialize(targetWindow.Handle);
					returnTarget = shellDocObjectView;
				}
			}
			return returnTarget;
		}

		/// <summary>
		/// GetTargets
		/// </summary>
		/// <param name="control">IControl</param>
		/// <returns>Collection of targets</returns>
		[MemberVisibility(MemberVisibilityLevel.Framework)]
		public ICollection GetTargets(IControl control)
		{
			if (control is Controls.WebPage)
			{
				if (mHtmlMatchingService != null)
					return (ICollection)mHtmlMatchingService.AllDocuments;
				else
					Diagnostic.TraceWarning(TraceCategory.WEB, (IDesignComponent)Adapter, this, "MicrosoftHTMLFactory.GetTargets: mHtmlMatchingService is null");
			}
			return null;
		}

		/// <summary>
		/// GetTargets
		/// </summary>
		/// <param name="control">IControl</param>
		/// <param name="warning">Warning, always null.</param>
		/// <returns>Collection of targets</returns>
		[MemberVisibility(MemberVisibilityLevel.Framework)]
		public ICollection GetTargets(IControl control, out GetTargetsWarning warning)
		{
			warning = null;
			return GetTargets(control);
		}

		#region IHtmlMatchingServiceProvider Members

		/// <summary>
		/// Gets the HTML matching service.
		/// </summary>
		/// <value>HTML matching service.</value>
		public IHtmlMatchingServiceBase HtmlMatchingServiceBase { get { return mHtmlMatchingService; } }

		#endregion

		/// <summary>
		/// Attaches the target.
		/// </summary>
		/// <param name="target">Target to attach.</param>
		protected override void AttachTarget(ITarget target)
		{
			base.AttachTarget(target);

			IServiceContainer serviceContainer =
				target.Site.GetService(typeof(IServiceContainer)) as IServiceContainer;
			if (serviceContainer != null)
			{
				mHtmlMatchingService = serviceContainer.GetService(typeof(IHtmlMatchingService))
					as IHtmlMatchingService;
				if (mHtmlMatchingService == null)
				{
					mHtmlMatchingService = new HtmlMatchingService(((WindowsAdapterBase)Adapter).GetInjectedAdapter(), target.Site);
					serviceContainer.AddService(typeof(IHtmlMatchingService), mHtmlMatchingService);
				}
			}
		}
	}
}
