using System.ComponentModel;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// A file upload field (an input of type file) of a web page, the control the input element designer makes
    /// for one; its value is the file chosen. RaltaRix.Adapters.Web.Controls.FileUploadField is its counterpart on the IE elements.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class FileUploadField : Input
    {
    }
}
