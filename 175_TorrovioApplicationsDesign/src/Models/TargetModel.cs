using RaltaRix.Adapters;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.UI;

namespace Torrovio.Applications.Design.Models;

/// <summary>
/// Target Model
/// </summary>
public class TargetModel : ModelBindableBase
{
    #region Public Properties

    /// <summary>
    /// Gets or sets the Target.
    /// </summary>
    /// <value>The Target.</value>
    public ITarget Target { get; set; }

    /// <summary>
    /// Gets or sets whether this target is matched.
    /// </summary>
    /// <value>The Value.</value>
    public bool Matched { get; set; }

    /// <summary>
    /// Gets or sets whether this target is prototype.
    /// </summary>
    /// <value>The Value.</value>
    public bool IsPrototype { get; set; }

    /// <summary>
    /// Gets or sets the Target Property1.
    /// </summary>
    /// <value>The Value.</value>
    public string TargetProperty1 { get; set; }

    /// <summary>
    /// Gets or sets the Target Property2.
    /// </summary>
    /// <value>The Value.</value>
    public string TargetProperty2 { get; set; }

    /// <summary>
    /// Gets or sets the Target Property3.
    /// </summary>
    /// <value>The Value.</value>
    public string TargetProperty3 { get; set; }

    /// <summary>
    /// Gets or sets the Target Property4.
    /// </summary>
    /// <value>The Value.</value>
    public string TargetProperty4 { get; set; }

    /// <summary>
    /// Gets or sets the Target Property5.
    /// </summary>
    /// <value>The Value.</value>
    public string TargetProperty5 { get; set; }

    /// <summary>
    /// Gets or sets the Attached To
    /// </summary>
    /// <value>The Attached To</value>
    public string AttachedTo { get; set; }
    #endregion
}
