/*
 * Presents a combo box as a bool: index 1 reads as true, and any other index (including -1 when
 * nothing is selected) reads as false; setting false selects index 0.
 */
using System.Windows.Controls;

namespace Torrovio.RobotRuntimeHelper.UI.Controls
{
    public partial class BoolSelector : UserControl
    {
        #region Properties

        public bool Value
        {
            get 
            {
                return comboBox.SelectedIndex == 1;
            }
            set { comboBox.SelectedIndex = value==true?1:0; }
        }

        #endregion

        #region Constructor

        public BoolSelector()
        {
            InitializeComponent();
        }

        #endregion
    }
}
