using System;
using System.Threading;
using Torrovio.RaltaRix;

namespace Torrovio.Shared.System.Services
{
    /// <summary>
    /// Makes the threads the services start, each handed out as an <see cref="IThread"/> over a new, not yet started
    /// thread that runs the given method.
    /// </summary>
    [Service(typeof(IThreadFactory), ServiceType.Singleton, SupportedContainers.All)]
    public class ThreadFactory : IThreadFactory
    {
        public IThread CreateThread(ParameterizedThreadStart action)
        {
            return new ThreadWrapper(new Thread(action ?? throw new ArgumentNullException(nameof(action))));
        }

        public IThread CreateThread(ThreadStart threadStart)
        {
            return new ThreadWrapper(new Thread(threadStart ?? throw new ArgumentNullException(nameof(threadStart))));
        }

        private class ThreadWrapper : IThread
        {
            private readonly Thread mThread;

            public ThreadWrapper(Thread thread)
            {
                mThread = thread;
            }

            public bool IsAlive => mThread.IsAlive;
            public bool IsBackground { get => mThread.IsBackground; set => mThread.IsBackground = value; }
            public bool IsThreadPoolThread => mThread.IsThreadPoolThread;
            public string Name { get => mThread.Name; set => mThread.Name = value; }
            public ThreadState ThreadState => mThread.ThreadState;
            public ThreadPriority Priority { get => mThread.Priority; set => mThread.Priority = value; }
            public int ManagedThreadId => mThread.ManagedThreadId;
            public ExecutionContext ExecutionContext => mThread.ExecutionContext;

            public void SetApartmentState(ApartmentState state) => mThread.SetApartmentState(state);
            public ApartmentState GetApartmentState() => mThread.GetApartmentState();
            public bool TrySetApartmentState(ApartmentState state) => mThread.TrySetApartmentState(state);
            public void Interrupt() => mThread.Interrupt();
            public void Join() => mThread.Join();
            public void Join(TimeSpan timespan) => mThread.Join(timespan);
            public void Join(int millisecondsTimeout) => mThread.Join(millisecondsTimeout);
            public void Start() => mThread.Start();
            public void Start(object obj) => mThread.Start(obj);
        }
    }
}
