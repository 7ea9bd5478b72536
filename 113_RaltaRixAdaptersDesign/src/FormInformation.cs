using System.Windows;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Used to get form info when a test method spawns a dialog.
    /// </summary>
    
    public class FormInformation
    {
        /// <summary>
        /// Leaves WindowState at its default and Top and Left at 0.
        /// </summary>
        public FormInformation(){}

        /// <summary>
        /// Records state and position only; the size is not kept.
        /// </summary>
        public FormInformation(Window form)
        {
            this.WindowState = form.WindowState;
            this.Top = form.Top;
            this.Left = form.Left;
        }

        public WindowState WindowState { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
    }
}
