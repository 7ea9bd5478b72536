// Stands in for Interop.MSTSCLib.dll: the interface of the Remote Desktop client control's advanced settings that
// the product sets. The control is COM (mstscax.dll), which this machine does not have.
namespace MSTSCLib
{
    public interface IMsRdpClientAdvancedSettings8
    {
        string ClearTextPassword { set; }
        bool EnableCredSspSupport { get; set; }
    }
}
