/*
 * Base for tabs that host a legacy adapter designer tab inside a FrameworkElement. Initialize
 * checks that the design component is an adapter and resolves the tab manager registered on its
 * site. It then creates the subclass's TabType through the factory, initializes it with the
 * adapter, renames the tab of TabModelType with the legacy tab's text and loads the element to
 * display. Dispose tears that element down on the first call.
 */
using Torrovio.Applications.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Shared;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.ViewModels;

public abstract class BaseLegacyTabViewModel : DesignComponentChildViewModel
{
    private bool mDisposing;
    private readonly ILegacyAdapterDesignerLoaderService mLegacyAdapterDesignerLoaderService;
    private readonly ILegacyTabFactory mLegacyTabFactory;
    private FrameworkElement mLegacyTabElement;

    /// <summary>
    /// TabType is what the factory builds; TabModelType is the tab type whose header the tab
    /// manager renames.
    /// </summary>
    protected internal abstract Type TabType { get; }
    protected internal abstract Type TabModelType { get; }

    [ExcludeFromCodeCoverage]
    public BaseLegacyTabViewModel()
    {
        LegacyTabElement = new FrameworkElement();
    }

    public BaseLegacyTabViewModel(IEventAggregator eventAggregator, ILegacyAdapterDesignerLoaderService legacyAdapterDesignerLoaderService, ILegacyTabFactory legacyTabFactory)
        : base(eventAggregator)
    {
        mLegacyAdapterDesignerLoaderService = legacyAdapterDesignerLoaderService;
        mLegacyTabFactory = legacyTabFactory;
    }

    [ExcludeFromCodeCoverage]
    public FrameworkElement LegacyTabElement
    {
        get => mLegacyTabElement;
        set
        {
            mLegacyTabElement = value;
            RaisePropertyChanged(nameof(LegacyTabElement));
        }
    }

    protected internal IAdapterDesignerTabManager AdapterDesignerTabManager { get; private set; }

    protected override void Initialize()
    {
        if (DesignComponent == null)
        {
            throw new ArgumentNullException(nameof(DesignComponent));
        }

        if (!(DesignComponent is IAdapter adapter))
        {
            throw new ApplicationException(
                $"Failed to convert {nameof(DesignComponent)} to {typeof(IAdapter)}.");
        }

        // Resolves the tab manager that AdapterDesignerViewModelBase registers on the adapter's
        // site, so that designer must be initialized first.
        AdapterDesignerTabManager = ((IComponent)adapter).Site.GetService<IAdapterDesignerTabManager>(true);

        var tab = mLegacyTabFactory.CreateTab(TabType);
        tab.Initialize(adapter);
        // The header is set before the legacy element is loaded.
        AdapterDesignerTabManager.SetTabHeader(TabModelType, tab.GetTabText(adapter));
        LegacyTabElement = mLegacyAdapterDesignerLoaderService.GetLegacyDesignerTab(tab);
    }

    public override void Dispose()
    {
        // The flag limits element disposal to the first call; an element that is not IDisposable
        // is simply dropped, while base.Dispose still runs on every call.
        if (!mDisposing)
        {
            mDisposing = true;

            if (mLegacyTabElement != null)
            {
                (mLegacyTabElement as IDisposable)?.Dispose();
                mLegacyTabElement = null;
            }
        }

        base.Dispose();
    }
}
