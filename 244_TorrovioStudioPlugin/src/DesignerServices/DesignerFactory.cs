/*
 * Contracts for the plugin's designer side. One kind returns a WPF ContentControl for a file,
 * optionally for a given view type and DI container. Another rebuilds a design component from an
 * id on a loader host. A factory builds host loader services from a service provider.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Windows;
using System.Windows.Controls;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Plugin.DesignerServices
{
	public interface IDesignerFactory
	{
		ContentControl GetDesignerControl(FileInformation fileInfo);
	}

	public interface IDesignerSerializerFactory
	{
		IDesignComponent Deserialize(IDesignerLoaderHost host, string id);
	}

	public interface IContentCreator
	{
		ContentControl GetDesignerControl(FileInformation fileInfo, Type viewType, IDIContainer container);
	}

    public interface IDesignerHostLoaderFactory
    {
        IDesignerHostLoaderService CreateDesignerHostLoaderService(IServiceProvider serviceProvider);
    }
    
    public interface IDesignerHostLoaderService
	{
		bool Load(IDesignerLoaderHost host, string designCompId);
	}

	public interface IDesignerHostLoaderFileTypeService : IDesignerHostLoaderService
    {
        /// <summary>
        /// Adds an Initialize step to the inherited Load contract; it takes a service provider and
        /// a KnownFileType.
        /// </summary>
        void Initialize(IServiceProvider serviceProvider, KnownFileType fileType);
    }
}
