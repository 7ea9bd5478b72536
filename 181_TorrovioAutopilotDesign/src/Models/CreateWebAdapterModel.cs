namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// Creates a web adapter: the page it starts on and the template of the new adapter file.
/// </summary>
public class CreateWebAdapterModel : CreateAdapterModel
{
    public string StartPage { get; set; }

    public string TemplateItemId { get; set; }
}
