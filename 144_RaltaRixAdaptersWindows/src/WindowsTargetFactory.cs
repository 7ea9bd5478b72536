using System;
using System.ComponentModel;

using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// The base of the target factories of the windows adapter. A factory is a control that matches the module its
	/// <see cref="TargetFactoryAttribute"/> names; once attached, it is registered with the module's process, which
	/// asks it (<see cref="CreateTarget"/>) for a more specific target for each window it creates.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class WindowsTargetFactory : MatchControl, ITargetFactory
	{
		private bool mEnabled = true;
		private bool? mInvokeAfterAll;
		private readonly TranslatorDataList mTranslators = new TranslatorDataList();
		private IWindowsProcess mProcess;
		private readonly ExcludedProcessList mExcludedProcesses = new ExcludedProcessList();

		/// <summary>
		/// The files to inject, once computed by <see cref="FilesToInject"/>; cleared by <see cref="ClearFilesToInjectCache"/>.
		/// </summary>
		protected FileToInject[] FilesToInjectCache { get; set; }

		/// <summary>
		/// Whether the process asks this factory for targets.
		/// </summary>
		[DefaultValue(true)]
		public virtual bool Enabled
		{
			get { return mEnabled; }
			set { mEnabled = value; }
		}

		/// <summary>
		/// Whether the process asks this factory after all the others; by default as its TargetFactory attribute says.
		/// </summary>
		[Browsable(false)]
		public virtual bool InvokeAfterAll
		{
			get
			{
				if (mInvokeAfterAll == null)
				{
					TargetFactoryAttribute attribute = (TargetFactoryAttribute)Attribute.GetCustomAttribute(GetType(), typeof(TargetFactoryAttribute));
					mInvokeAfterAll = attribute != null && attribute.InvokeAfterAll;
				}
				return mInvokeAfterAll.Value;
			}
			set { mInvokeAfterAll = value; }
		}

		[Browsable(false)]
		public virtual bool XrayEnabledDependent
		{
			get { return false; }
		}

		[Browsable(false)]
		public virtual bool IsPriorityFactory
		{
			get { return false; }
		}

		/// <summary>
		/// The files to inject into the process for this factory's targets; none by default.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Library)]
		public virtual FileToInject[] FilesToInject
		{
			get { return FilesToInjectCache; }
		}

		[Browsable(false)]
		public virtual TranslatorDataList Translators
		{
			get { return mTranslators; }
		}

		public void ClearFilesToInjectCache()
		{
			FilesToInjectCache = null;
		}

		/// <summary>
		/// The processes this factory makes no targets for.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ExcludedProcessList ExcludedProcesses
		{
			get { return mExcludedProcesses; }
		}

		/// <summary>
		/// The process whose windows this factory creates targets for.
		/// </summary>
		[Browsable(false)]
		public IWindowsProcess Process
		{
			get { return mProcess; }
		}

		/// <summary>
		/// The container the factory creates its targets in: that of the process.
		/// </summary>
		[Browsable(false)]
		protected ITargetContainer TargetContainer
		{
			get { return mProcess != null ? mProcess.ProcessTargetContainer : (Target as RaltaRix.Adapters.Target)?.TargetContainer; }
		}

		/// <summary>
		/// Returns a target of a more specific type for the default target the process made, or null to keep it.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{
			return null;
		}

		/// <summary>
		/// Registers the factory with the process of the module it was matched to.
		/// </summary>
		protected override void AttachTarget(ITarget target)
		{
			base.AttachTarget(target);

			IWindowsModule module = target as IWindowsModule;
			mProcess = module != null ? module.Process : target as IWindowsProcess;
			if (mProcess != null)
				mProcess.RegisterTargetFactory(this);
		}

		protected override void DetachTarget()
		{
			if (mProcess != null)
			{
				mProcess.UnregisterTargetFactory(this);
				mProcess = null;
			}
			base.DetachTarget();
		}
	}
}
