using System.ComponentModel.Design;

namespace Torrovio.Studio.UI.Services;

/// <summary>
/// Service to provide additional UI-specific behavior while an UITypeEditor is active.
/// </summary>
public interface IUITypeEditorUIService
{
	/// <summary>
	/// Request updated data from the <see cref="UITypeEditor.GetEditStyle(ITypeDescriptorContext)"/> method.
	/// </summary>
	void Refresh();
}
