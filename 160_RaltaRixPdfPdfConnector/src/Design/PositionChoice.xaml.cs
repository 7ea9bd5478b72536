/*
 * Provides a checkbox-based control that acts like a single-choice radio group over the
 * SearchPosition values. Each enum value's integer is an index into a checkbox array, so the
 * Choice property and the checked handler can move between box and value. When a box is checked,
 * the handler unchecks all the others and raises ChoiceChanged with the new position.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    /// <summary>
    /// Position Choice checkbox object
    /// </summary>
    public partial class PositionChoice : DockPanel
    {
        /// <summary>
        /// The position used when nothing is checked, and the one Reset selects.
        /// </summary>
        const SearchPosition DEFAULT_CHOICE = SearchPosition.Right;

        /// <summary>
        /// Indexed by the integer value of SearchPosition, so the enum values must run from zero
        /// with no gaps, one box per value.
        /// </summary>
        CheckBox[] mChoioceCheckBoxes;

        /// <summary>
        /// The choice of position to start at
        /// </summary>
        public SearchPosition Choice
        {
            get 
            {
                // Returns the first checked box in enum order; if none is checked, it falls back
                // to Right.
                foreach (SearchPosition position in Enum.GetValues(typeof(SearchPosition)))
                {
                    if (mChoioceCheckBoxes[(int)position].IsChecked == true)
                        return position;
                }

                return DEFAULT_CHOICE;
            }
            set
            {
                // Setting only checks the chosen box; unchecking the others is left to
                // ChoiceChecked when it handles that box's Checked event.
                mChoioceCheckBoxes[(int)value].IsChecked = true;
            }
        }

        /// <summary>
        /// Resets the position choice to it's default Right setting.
        /// </summary>
        public void Reset()
        {
            Choice = DEFAULT_CHOICE;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public PositionChoice()
        {
            InitializeComponent();

            //Make sure the order is linear with enum
            mChoioceCheckBoxes = new CheckBox[Enum.GetValues(typeof(SearchPosition)).Length];
            // Each box is placed at its enum value's integer; an enum value with no box leaves a
            // null slot, which ChoiceChecked skips.
            mChoioceCheckBoxes[(int)SearchPosition.Right] = chkRight;
            mChoioceCheckBoxes[(int)SearchPosition.Left] = chkLeft;
            mChoioceCheckBoxes[(int)SearchPosition.Above] = chkAbove;
            mChoioceCheckBoxes[(int)SearchPosition.Below] = chkBelow;

            //Needed to apply UI with default value.
            Reset();
        }

        private void ChoiceChecked(object sender, RoutedEventArgs e)
        {
            // Checked events can arrive during InitializeComponent, before the constructor has
            // built the array, so they are ignored.
            if (mChoioceCheckBoxes == null)
                return;

            SearchPosition newChoice = DEFAULT_CHOICE;
            for (int i = 0; i < mChoioceCheckBoxes.Length; i++)
            {
                CheckBox box = mChoioceCheckBoxes[i];

                if (box == null)
                    continue;

                // The index of the box that raised the event becomes the new choice, for example
                // index 1 gives (SearchPosition)1.
                if (box == sender)
                {
                    // Disabling the checked box stops the user from unchecking it, so one position
                    // always stays selected.
                    box.IsEnabled = false;
                    newChoice = (SearchPosition)i;
                }
                else
                {
                    // Each other box is enabled again and unchecked, which gives the
                    // single-selection behaviour.
                    box.IsEnabled = true;
                    box.IsChecked = false;
                }
            }

            // Subscribers receive the index-derived position; if the sender matched no box, the
            // default Right is reported.
            if (ChoiceChanged != null)
                ChoiceChanged(this, new ChoiceChangedArgs(newChoice));
        }

        /// <summary>
        /// Event raised when the radio's value is updated.
        /// </summary>
        public event EventHandler<ChoiceChangedArgs> ChoiceChanged;
    }

    /// <summary>
    /// Event ags used when the value of the RadioChoice is updated.
    /// </summary>
    public class ChoiceChangedArgs : EventArgs
    {
        /// <summary>
        /// The position chosen at the moment the event was raised; only the constructor sets it.
        /// </summary>
        public SearchPosition Choice { get; private set; }

        public ChoiceChangedArgs(SearchPosition searchPosition)
        {
            Choice = searchPosition;
        }
    }
}
