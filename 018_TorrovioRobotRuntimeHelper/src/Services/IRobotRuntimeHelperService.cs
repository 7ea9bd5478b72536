/*
 * Contract with two calls, one that shows the form and one that hides it.
 */
namespace Torrovio.RobotRuntimeHelper.Services
{
    public interface IRobotRuntimeHelperService
    {
        void ShowForm();
        void HideForm();

    }
}
