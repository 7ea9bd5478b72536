/*
 * Contract that mirrors the state, naming, priority, apartment, join and start members of
 * System.Threading.Thread. Join can take no argument, a TimeSpan or milliseconds. Start can take
 * an object argument.
 */
using System.Threading;

namespace Torrovio.Shared
{
    public interface IThread
    {
        bool IsAlive { get; }
        bool IsBackground { get; set; }
        bool IsThreadPoolThread { get; }
        string Name { get; set; }
        ThreadState ThreadState { get; }
        ThreadPriority Priority { get; set; }
        int ManagedThreadId { get; }
        ExecutionContext ExecutionContext { get; }

        void SetApartmentState(ApartmentState state);
        ApartmentState GetApartmentState();
        bool TrySetApartmentState(ApartmentState state);

        void Interrupt();
        void Join();
        void Join(global::System.TimeSpan timespan);
        void Join(int millisecondsTimeout);

        void Start();
        void Start(object obj);
    }
}
