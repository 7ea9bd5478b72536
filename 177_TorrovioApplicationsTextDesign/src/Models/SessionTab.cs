/*
 * Designer tab headed SESSION whose DelayedInitialization override always returns true.
 */
using Torrovio.Design.Models;

namespace Torrovio.Applications.Text.Design.Models;

public class SessionTab : BaseDesignerTab
{
    public SessionTab()
    {
        Header = "SESSION";
    }
        
    public override bool DelayedInitialization
    {
        get { return true; }
    }
}
