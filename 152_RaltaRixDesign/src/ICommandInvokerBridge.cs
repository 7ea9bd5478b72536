/*
 * Defines a contract for checking whether a delete can run, then running it.
 */
namespace RaltaRix.Design
{
    public interface ICommandInvokerBridge
    {
        bool CanInvokeDelete();
        void InvokeDelete();
    }
}
