using System;
using Torrovio.Core.Shared;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Locks the studio's designer tab selection while a review (an automation's split view) runs: the shell's state
    /// follows its lock.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class DesignerTabSelectionService : IDesignerTabSelectionService
    {
        public event EventHandler<LockChangedEventArgs> LockChanged;

        public void BeginLock() => LockChanged?.Invoke(this, new LockChangedEventArgs(true));

        public void EndLock() => LockChanged?.Invoke(this, new LockChangedEventArgs(false));
    }
}
