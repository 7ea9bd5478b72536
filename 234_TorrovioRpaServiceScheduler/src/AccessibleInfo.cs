using System.Diagnostics;
using System.Windows.Forms;
using Accessibility;

namespace Torrovio.RpaService.Scheduler
{
    /// <summary>
    /// A control of a window seen through its Microsoft Active Accessibility object: its role and name
    /// as read when it was found.
    /// </summary>
    [DebuggerDisplay("{Role} - {Name}")]
    public class AccessibleInfo
    {
        public AccessibleInfo(IAccessible accessible)
        {
            Accessible = accessible;
            Name = (accessible.get_accName(ControlProvider.CHILDID_SELF) ?? string.Empty).Trim();
            Role = accessible.get_accRole(ControlProvider.CHILDID_SELF) is int role ? (AccessibleRole)role : AccessibleRole.None;
        }

        public IAccessible Accessible { get; private set; }

        public string Name { get; private set; }

        public AccessibleRole Role { get; private set; }
    }
}
