/*
 * Contract that puts a pause of a given number of milliseconds behind an interface.
 */
namespace Torrovio.Shared
{
    public interface IPauseService
    {
        void Sleep(int milliseconds);
    }
}
