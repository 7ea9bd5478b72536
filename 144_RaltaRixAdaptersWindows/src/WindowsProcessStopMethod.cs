/*
 * Stop takes one of these values together with separate close and terminate timeouts.
 */
namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Indicates a method by which a Process should terminate
    /// </summary>
    
    public enum WindowsProcessStopMethod
    {
        
        None,
        ForceClose,
        SimulateClose,
        ForceCloseThenTerminate,
        SimulateCloseThenTerminate,
        Terminate
    }
}
