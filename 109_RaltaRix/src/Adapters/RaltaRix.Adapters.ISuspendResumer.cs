/*
 * Resumes suspended work and registers a callback for when a resume timeout elapses.
 */
using System.Windows.Forms;

namespace RaltaRix.Adapters;

public interface ISuspendResumer
{
    void Resume();

    void NotifyResumeTimeout(double timeout, MethodInvoker timerElapsedCallback);
}
