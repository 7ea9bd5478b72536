/*
 * Design-time support for a WindowsProcess target. Initialize collects the required services from
 * the process's site and creates a TargetDesignerContainer. It registers that container in the
 * process's service container and adds it to the adapter's designer container, then subscribes to
 * process creation and module loads. For each module with no control yet, the designer searches
 * the factory configuration cache by module name and file version. It builds a factory from the
 * first match, unless a factory of that type already exists. Creating a factory adds it to the
 * adapter's Controls with change notifications, sets its target type, adds assembly and file
 * references, and attaches module match rules.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms.Design;

using RaltaRix.ComponentModel;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using Application = RaltaRix.Adapters.Windows.WindowsProcess; // the process target this designer serves

namespace RaltaRix.Adapters.Windows.Design
{
	public class WindowsProcessDesigner : TargetDesigner
	{
		#region Fields

		private ITargetFactoryConfigurationService mTargetFactoryConfigurationService;
		private ITargetFactoryService mTargetFactoryService;
		private INameValidationService mNameValidationService;
		private ITargetContainer mTargetContainer;

		private RaltaRix.Services.IExtendedUIService mExtendedUIService = null;

		private WindowsProcess mProcess;
		#endregion

		#region Public Endface

		/// <summary>
		/// Gets the IWindowsProcess instance this designer is associated with.
		/// </summary>
		protected IWindowsProcess Process
		{
			get { return this.mProcess; }
		}

		/// <summary>
		/// Gets the type resolution service of the designer host, which the target factory types are resolved by.
		/// </summary>
		protected RaltaRix.TypeManagement.IExtendedTypeResolutionService ExtendedTypeResolutionService
		{
			// This getter calls GetService on every access and is not cached, so it can return
			// null if the service is missing.
			get { return (RaltaRix.TypeManagement.IExtendedTypeResolutionService)this.GetService(typeof(RaltaRix.TypeManagement.IExtendedTypeResolutionService)); }
		}

		/// <summary>
		/// Gets the ITargetFactoryConfigurationService instance for the parent adapter.
		/// </summary>
		protected ITargetFactoryConfigurationService TargetFactoryConfigurationService
		{
			get { return this.mTargetFactoryConfigurationService; }
		}

		/// <summary>
		/// Gets the ITargetFactoryService instance for the parent adapter.
		/// </summary>
		protected virtual ITargetFactoryService TargetFactoryService
		{
			get
			{
				// The service is fetched lazily on first use and then cached; the first access
				// throws ServiceNotAvailableException if the site lacks it.
				if (mTargetFactoryService == null)
				{
					mTargetFactoryService = this.Process.Site.GetService(typeof(ITargetFactoryService)) as ITargetFactoryService;
					if (mTargetFactoryService == null)
						throw new ServiceNotAvailableException(typeof(ITargetFactoryService));
				}
				return mTargetFactoryService;
			}
		}

		protected ITargetContainer TargetContainer
		{
			get { return this.mTargetContainer; }
		}
		#endregion

		#region Overridden from Component

		/// <summary>
		/// Initializes the designer.
		/// </summary>
		/// <param name="component">An IWindowsProcess instance.</param>
		public override void Initialize(IComponent component)
		{
			// Every required service is checked before any state is registered, so a missing
			// service throws before the container is added or the events are attached.
			// base.Initialize runs last.
			this.mProcess = component as WindowsProcess;
			if (this.mProcess == null)
				throw new ApplicationException("Component does implement IWindowsProcess.");

			this.mExtendedUIService = this.mProcess.Site.GetService(typeof(RaltaRix.Services.IExtendedUIService)) as RaltaRix.Services.IExtendedUIService;
			if (this.mExtendedUIService == null)
				throw new ServiceNotAvailableException(typeof(RaltaRix.Services.IExtendedUIService));

			this.mTargetFactoryConfigurationService = this.Process.Site.GetService(typeof(ITargetFactoryConfigurationService)) as ITargetFactoryConfigurationService;
			if (this.mTargetFactoryConfigurationService == null)
				throw new ServiceNotAvailableException(typeof(ITargetFactoryConfigurationService));

			this.mNameValidationService = this.Process.Site.GetService(typeof(RaltaRix.Design.INameValidationService)) as RaltaRix.Design.INameValidationService;
			if (this.mNameValidationService == null)
				throw new ServiceNotAvailableException(typeof(RaltaRix.Design.INameValidationService));

			IServiceContainer container = this.mProcess.ServiceProvider.GetService(typeof(IServiceContainer)) as IServiceContainer;
			if (container == null)
				throw new ServiceNotAvailableException(typeof(IServiceContainer));

			ITargetDesignerContainer adapterTargetDesigner = this.mProcess.ServiceProvider.GetService(typeof(ITargetDesignerContainer)) as ITargetDesignerContainer;
			if (adapterTargetDesigner == null)
				throw new ServiceNotAvailableException(typeof(ITargetDesignerContainer));

			// The new container is registered under both ITargetDesignerContainer and
			// ITargetContainer, then joined to the adapter's container, so lookups through either
			// interface reach the same instance.
			this.mTargetContainer = new TargetDesignerContainer(this.Process, container);
			container.AddService(typeof(ITargetDesignerContainer), this.mTargetContainer);
			container.AddService(typeof(ITargetContainer), this.mTargetContainer);
			adapterTargetDesigner.AddContainer(this.mTargetContainer);

			this.mProcess.Created += new EventHandler(OnProcessCreated);
			this.mProcess.ModuleLoaded += new WindowsModuleEventHandler(OnProcessModuleLoaded);

			base.Initialize(component);
		}

		#endregion

		#region Overridden from ControlDesigner

		/// <summary>
		/// Returns the control type supported by this designer.
		/// </summary>
		/// <returns>The Application type.</returns>
		public override Type GetControlType()
		{
			// Application is an alias for WindowsProcess.
			return typeof(Application);
		}

		/// <summary>
		/// This delegate lets CreateTargetFactory be passed to
		/// SafeInvokeHelper.InvokeControl.Invoke as a Delegate with an object array of arguments.
		/// </summary>
		private delegate void CreateTargetFactoryDelegate(ITargetFactoryConfigurationData data, IWindowsModule module, Type type, Application application, bool useDataForMatchRules);
		/// <summary>
		/// Throws ArgumentException when data.Type cannot be resolved, and does nothing when a
		/// factory of that type already exists.
		/// </summary>
		public virtual void CreateFactory(ITargetFactoryConfigurationData data, IWindowsModule module, bool useDataForMatchRules)
		{
			Type type = this.ExtendedTypeResolutionService.GetType(data.Type, false, true);
			if (type == null)
			{
				string msg;
				// The type string is split on commas to build the message. "Ns.MyFactory, MyAsm"
				// gives split[0] "Ns.MyFactory" and split[1] " MyAsm", which produces the
				// load-failure message; "Ns.MyFactory" alone gives one part, which produces the
				// missing-name message.
				string[] split = data.Type.Split(',');
				if (split.Length < 2)
					msg = string.Format(CultureInfo.CurrentCulture,
										"Factory type {0} could not be located. Either the type name or assembly name is missing from the type specification.", data.Type);
				else
					msg = string.Format(CultureInfo.CurrentCulture,
										"Factory type {0} in assembly {1} could not be loaded. Verify that the assembly is present and that it contains the type.", split[0], split[1]);
				throw new ArgumentException(msg);
			}

			foreach (ITargetFactory factory in this.TargetFactoryService.Factories)
			{
				// IsInstanceOfType also matches subclasses, so an existing factory of a derived
				// type also stops a new one from being created.
				if (type.IsInstanceOfType(factory))
				{
					/* The factory of this type was already created */
					return;
				}
			}

			// The application argument is always passed as null from here.
			SafeInvokeHelper.InvokeControl.Invoke(new CreateTargetFactoryDelegate(CreateTargetFactory), new object[] { data, module, type, null, useDataForMatchRules });
		}

		public override bool CreateControlMatchRules( IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			// Process targets are identified by a process-name match rule.
			return this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Windows.MatchRules.ProcessNameMatchRule), control, provider);
		}

		protected override ITarget GetParentTarget(IControl control)
		{
			// A process is a top-level target, so it never has a parent target.
			return null;
		}

		protected virtual void SearchFactories(IWindowsModule module)
		{
			// Modules that already have a control are skipped, so a module is not given a factory
			// twice.
			if (module.Control == null)
			{
				IList<ITargetFactoryConfigurationData> dataList
					= this.TargetFactoryConfigurationService.SearchFactories(module.Name, module.FileVersion);
				// The loop stops after the first entry, so only the first matching configuration
				// is used; an empty list creates nothing.
				foreach (ITargetFactoryConfigurationData data in dataList)
				{
					this.CreateFactory(data, module, true);
					break;
				}
			}
		}

		private delegate void OnComponentChangedDelegate(object component, MemberDescriptor member, object oldValue, object newValue);
		protected virtual void CreateTargetFactory(ITargetFactoryConfigurationData data, IWindowsModule module, Type type, Application application, bool useDataForMatchRules)
		{
			IAdapterComponentCreator creator = this.DesignerHost.GetService<IAdapterComponentCreator>(true);

			// The component is named after the type's short name and initialized with the module
			// before it is added to the adapter.
			ITargetFactory factory = (ITargetFactory)creator.CreateComponent(type, type.Name);
			factory.Initialize(module);
			System.ComponentModel.PropertyDescriptor prop = System.ComponentModel.TypeDescriptor.GetProperties(this.Adapter)["Controls"];

			// Wrapping the Controls change in OnComponentChanging and OnComponentChanged lets
			// component-change listeners see the new factory; the old value is given as null and
			// the new value as the factory.
			this.ComponentChangeService.OnComponentChanging(this.Adapter, prop);
			this.Adapter.Controls.Add(factory);
			this.ComponentChangeService.OnComponentChanged(this.Adapter, prop, null, factory);

			prop = System.ComponentModel.TypeDescriptor.GetProperties(factory)["TargetType"];
			// TargetType is set through its property descriptor rather than directly.
			prop.SetValue(factory, typeof(WindowsModule));

			/* Add the framework's necessary windows assemblies as a reference to the adapter.  Otherwise,
				* runtime errors will result from not being able to locate the necessary equality
				* comparers. */
			creator.ReferenceAssembly(factory.GetType().Assembly.GetName());

			// The flag is set only when at least one deployed file was added as a file reference,
			// and it controls the FileReferences change notification below. The factory's own
			// InvokeAfterAll is copied from data only in that case.
			bool InvokeAfterAll = false;
			if (data.DeployedFiles != null && data.DeployedFiles.Length != 0)
			{
				foreach (string file in data.DeployedFiles)
				{
					factory.Adapter.AddFileReference(file);
					InvokeAfterAll = true;
				}

				factory.InvokeAfterAll = data.InvokeAfterAll;
			}

			if (InvokeAfterAll)
			{
				System.ComponentModel.PropertyDescriptorCollection props = System.ComponentModel.TypeDescriptor.GetProperties(factory.Adapter);
				OnComponentChangedDelegate del = new OnComponentChangedDelegate(ComponentChangeService.OnComponentChanged);
				// ComponentChanged for FileReferences is raised through mExtendedUIService.Invoke,
				// with null old and new values.
				mExtendedUIService.Invoke(del, new object[] { factory.Adapter, props["FileReferences"], null, null });
			}

			// Match rules are added last, after the factory is in the adapter and its references
			// are set.
			this.CreateTargetFactoryMatchRules(data, module, factory, useDataForMatchRules);
		}

		/// <summary>
		/// A ModuleNameMatchRule is always added, and it receives data only when
		/// useDataForMatchRules is true. A ModuleVersionMatchRule is added only when data is in use
		/// and data.Version is not blank; for example, "  " adds no version rule.
		/// </summary>
		protected virtual void CreateTargetFactoryMatchRules(ITargetFactoryConfigurationData data, IWindowsModule module, ITargetFactory factory, bool useDataForMatchRules)
		{
			IAdapterComponentCreator creator = this.DesignerHost.GetService<IAdapterComponentCreator>(true);
			
			RaltaRix.Adapters.Windows.MatchRules.ModuleNameMatchRule moduleNameRule = creator.CreateComponent<RaltaRix.Adapters.Windows.MatchRules.ModuleNameMatchRule>();
			moduleNameRule.Initialize(factory, module, useDataForMatchRules ? data : null );
			factory.MatchRules.Add(moduleNameRule);

			if (useDataForMatchRules && data.Version != null && data.Version.Trim() != "")
			{
				RaltaRix.Adapters.Windows.MatchRules.ModuleVersionMatchRule moduleVersionRule = creator.CreateComponent<RaltaRix.Adapters.Windows.MatchRules.ModuleVersionMatchRule>();
				moduleVersionRule.Initialize(factory, module, data);
				factory.MatchRules.Add(moduleVersionRule);
			}
		}

		protected virtual void OnProcessCreated(object sender, EventArgs args)
		{
			// The module list is locked while it is enumerated, and factory creation for each
			// module runs inside that lock.
			lock (this.Process.Modules.SyncRoot)
			{
				foreach (IWindowsModule module in this.Process.Modules)
				{
					this.SearchFactories(module);
				}
			}
		}

		protected virtual void OnProcessModuleLoaded(object sender, WindowsModuleEventArgs args)
		{
			// Modules loaded after creation are handled one at a time, with the same search used
			// at creation.
			this.SearchFactories(args.Module);
		}

		/// <summary>
		/// Creates a unique internal name for the process based on its file name.
		/// </summary>
		/// <returns>The name.</returns>
		protected override string CreateUniqueName()
		{
			// The process name loses its directory and extension before it is passed to the
			// CreateUniqueName(string) overload; for example, "C:\apps\notepad.exe" becomes
			// "notepad".
			string baseName = CreateUniqueName(System.IO.Path.GetFileNameWithoutExtension(this.mProcess.Name));
			return baseName;
		}
		#endregion
	}
}
