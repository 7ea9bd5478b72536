/*
 * Abstract base for every node in the toolbox tree, adding a parent link, an image that raises a
 * change notification, search and visibility flags, and an abstract Name.
 */
using Newtonsoft.Json;

using Torrovio.Core.Shared.ViewModels;

using System.Windows.Media;

namespace Torrovio.Toolbox.Models;

public abstract class ToolboxBaseItemModel : ModelBindableBase
{
  protected ToolboxBaseItemModel() { }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  public ToolboxBaseItemModel Parent { get; set; }

	[NonSerialized] private ImageSource mImage;
	
  public ImageSource Image 
  { 
		get => mImage;
		set
		{
			mImage = value;
			RaisePropertyChanged(nameof(Image));
		}
  }
  public bool IsSearchable { get; set; } = true;
  public bool CanUpdateVisibility { get; set; } = true;
  public abstract string Name { get; set; }
}
