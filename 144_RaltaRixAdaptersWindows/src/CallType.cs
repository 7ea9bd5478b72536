/*
 * Internal enum whose values 1 to 5 follow COM's CALLTYPE numbering.
 */
using System.Windows.Forms;

namespace RaltaRix.Adapters.Windows
{
    enum CallType
    {
        TOPLEVEL = 1,
        NESTED = 2,
        ASYNC = 3,
        TOPLEVEL_CALLPENDING = 4,
        ASYNC_CALLPENDING = 5,
    }
}
