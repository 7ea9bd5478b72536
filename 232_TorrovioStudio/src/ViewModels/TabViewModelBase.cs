using System.Diagnostics.CodeAnalysis;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;

namespace Torrovio.Studio.ViewModels
{
  /// <summary>
  /// Base for tab-strip view models; FileName raises a change notification on every set, even when
  /// the value is unchanged.
  /// </summary>
  public abstract class TabViewModelBase : BindableBase
  {
    private string mFileName;

    /// <summary>Initializes a new instance of the <see cref="TabViewModelBase"/> class.</summary>
    [ExcludeFromCodeCoverage]
    protected TabViewModelBase()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="TabViewModelBase"/> class.</summary>
    /// <param name="serviceProvider">Service provider.</param>
    public TabViewModelBase(IDIProvider serviceProvider) : base(serviceProvider)
    {
    }

    /// <summary>Gets or sets the file name.</summary>
    /// <value>The file name</value>
    public string FileName
    {
      get => mFileName;
      set
      {
        // No equality check is made, so binding listeners are notified even when the same name is
        // set again.
        mFileName = value;
        this.RaisePropertyChanged(nameof(FileName));
      }
    }
  }
}
