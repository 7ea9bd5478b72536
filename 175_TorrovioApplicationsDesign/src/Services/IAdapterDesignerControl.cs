namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// The control the application designer's view model shows as its content.
    /// </summary>
    public interface IAdapterDesignerControl
    {
    }
}
