using System;
using System.Collections.Generic;

namespace Torrovio.Remoting
{
    /// <summary>
    /// A call sent with <see cref="IInvokeManagementService.BeginInvoke"/> whose answer is still awaited.
    /// </summary>
    public interface IInvokeWait : IDisposable
    {
        bool IsShortcutEventNotification { get; set; }

        IMethodCallMessage OriginalMessage { get; }

        IMethodReturnMessage Result { get; }

        List<nint> SharedMemoryHandles { get; }

        bool WaitForInvokeCompletion(int timeout);

        void InvokeComplete(IMethodReturnMessage result);
    }
}
