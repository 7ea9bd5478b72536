using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Delegate for handling just arrived messages
    /// </summary>
    /// <param name="m">Just arrived Message</param>
    /// <returns>If true then message processing will continue to child windows.
    /// If false then processing will stop</returns>
    public delegate bool MessageArrivedDelegate(ref Message m);
}
