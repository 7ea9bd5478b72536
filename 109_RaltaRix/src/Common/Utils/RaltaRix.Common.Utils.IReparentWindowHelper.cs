/*
 * Lets a caller supply a window's preferred size and a hook that runs before reparenting.
 */
using System.Drawing;

namespace RaltaRix.Common.Utils;

public interface IReparentWindowHelper
{
    Size GetCurrentWindowSize(nint windowHandle);

    void BeforeWindowReparented(nint windowHandle);
}
