namespace Torrovio.Citrix.Design.Services
{
    /// <summary>
    /// The control a Citrix context's designer shows; the view model takes it from the container as a ContentControl.
    /// </summary>
    public interface ICitrixContextControl
    {
    }
}
