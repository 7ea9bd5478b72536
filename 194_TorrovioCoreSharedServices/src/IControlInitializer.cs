namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// A control's view model that takes the arguments the control is made with (see <see cref="IControlService"/>).
    /// </summary>
    public interface IControlInitializer
    {
        void InitializeControl(object arguments = null);
    }
}
