namespace Torrovio.Applications.Text.Design.Services
{
    /// <summary>
    /// The control the text application designer's view model shows as its content.
    /// </summary>
    public interface ITextAdapterDesignerControl
    {
    }
}
