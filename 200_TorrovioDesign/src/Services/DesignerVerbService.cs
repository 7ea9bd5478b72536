using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using RaltaRix.Design;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Design.Services;

/// <summary>
/// The verbs of the component selected in one designer (the Studio's ContentProvider puts one into that designer's container and
/// initializes it with its design component): those of the component's designer and of its debug editors, as the
/// <see cref="IDesignerVerbLoader"/> gives them, read again when the designer's selection changes (Initialized; no selection
/// is the design component) and on OnRefresh (Refreshed). A verb's number is its place in Verbs, counted from 1.
/// </summary>
public class DesignerVerbService : IDesignerVerbService
{
    private readonly IDesignerVerbLoader mDesignerVerbLoader;
    private IDesignComponent mDesignComponent;
    private ISelectionService mSelectionService;
    private IComponent mComponent;
    private List<DesignerVerb> mVerbs = new List<DesignerVerb>();

    public DesignerVerbService(IDesignerVerbLoader designerVerbLoader)
    {
        mDesignerVerbLoader = designerVerbLoader;
    }

    public event EventHandler Initialized;
    public event EventHandler Refreshed;

    public IEnumerable<DesignerVerb> Verbs => mVerbs;

    public void Initialize(IDesignComponent designComponent, IComponent component)
    {
        mDesignComponent = designComponent;
        mSelectionService = designComponent.Site.GetService<ISelectionService>(true);
        mSelectionService.SelectionChanged += SelectionService_SelectionChanged;
        Load(component, Initialized);
    }

    public void OnRefresh() => Load(mComponent, Refreshed);

    public bool HasVerbs() => mVerbs.Count > 0;

    public Visibility GetVerbVisibility(int verb) => mVerbs[verb - 1].Visible && mVerbs[verb - 1].Enabled ? Visibility.Visible : Visibility.Collapsed;

    public string GetVerbText(int verb) => mVerbs[verb - 1].Text;

    public void InvokeVerb(int verb) => mVerbs[verb - 1].Invoke();

    public void InvokeDefaultAction() => mComponent.Site.GetService<IDesignerHost>(true).GetDesigner(mComponent)?.DoDefaultAction();

    private void SelectionService_SelectionChanged(object sender, EventArgs e) => Load(mSelectionService.PrimarySelection as IComponent ?? mDesignComponent, Initialized);

    private void Load(IComponent component, EventHandler loaded)
    {
        mComponent = component;
        mVerbs = mDesignerVerbLoader.GetVerbs(component).Concat(mDesignerVerbLoader.GetDebugEditorVerbs(component)).ToList();
        loaded?.Invoke(this, EventArgs.Empty);
    }
}
