using System.Threading;

namespace Torrovio.Shared.System.Services
{
    /// <summary>
    /// Pauses the calling thread.
    /// </summary>
    public class PauseService : IPauseService
    {
        public void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
