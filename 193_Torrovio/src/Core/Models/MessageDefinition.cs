/*
 * Describes a message box: a code and whether to show it, caption, icon name, Windows Forms button
 * set, default button and text.
 */
namespace Torrovio.Core.Models
{
    using System.Windows.Forms;

    public class MessageDefinition
    {
        public string Code { get; set; }

        public bool IncludeCode { get; set; }
        
        public string Caption { get; set; }
        
        public string IconName { get; set; }
       
        public MessageBoxButtons Button { get; set; }
       
        public MessageBoxDefaultButton DefaultButton { get; set; }
        
        public string Message { get; set; }
    }
}
