/*
 * Carries the settings that pick a window factory: type and assembly names, a minimum and maximum
 * version, and a module name. Each public property reads or writes its private field without
 * checks, and the designer attributes keep them in property grids and designer serialization.
 * Subclasses reach an ITypeResolutionService through the protected property, which fetches it
 * lazily from the component's site.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Windows;

[ObjectExplorer(false)]
[DesignerCategory("Code"), ToolboxItem(false)]
public class WindowFactoryConfiguration : Component, IWindowFactoryConfiguration
{
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[Browsable(true)]
	public string Type
	{
		get => mType;
		set => mType = value;
	}

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[Browsable(true)]
	public string Assembly
	{
		get => mAssembly;
		set => mAssembly = value;
	}

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[Browsable(true)]
	public Version MaximumVersion
	{
		get => mMaximumVersion;
		set => mMaximumVersion = value;
	}

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[Browsable(true)]
	public Version MinimumVersion
	{
		get => mMinimumVersion;
		set => mMinimumVersion = value;
	}

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[Browsable(true)]
	public string ModuleName
	{
		get => mModuleName;
		set => mModuleName = value;
	}

	protected ITypeResolutionService TypeResolutionService
	{
		// The component must be sited first; the first read asks Site for the service, caches it,
		// and throws ServiceNotAvailableException if none is offered, so later reads reuse the
		// cached one.
		get
		{
			if (mTypeResolutionService == null)
			{
				mTypeResolutionService = Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
				if (mTypeResolutionService == null)
					throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
			}
			return mTypeResolutionService;
		}
	}

	private string mAssembly;
	private string mType;
	private string mModuleName;
	private Version mMaximumVersion;
	private Version mMinimumVersion;
	private ITypeResolutionService mTypeResolutionService;
}
