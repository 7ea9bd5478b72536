/*
 * Designer tab whose header is set to "INTERFACE" on construction.
 */
namespace Torrovio.Design.Models
{
    public class InterfaceDesignerTab : BaseDesignerTab
    {
        public InterfaceDesignerTab()
        {
            Header = "INTERFACE";
        }
    }
}
