/*
 * Adds a word-completion popup to a text box. Keystrokes build mCurrentWord from consecutive
 * letters and digits, and after each change the sorted source list is filtered by case-insensitive
 * prefix. Matching entries are shown in a ListBox placed under the caret in the text box's parent.
 * Enter or a click on the list replaces the typed word with the selected entry. Backspace, arrow
 * keys, mouse clicks and non-word characters shorten or reset the tracked word.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace RaltaRix.Adapters.Design.Editors
{
    /// <summary>
    /// Summary description for Intellisense.
    /// </summary>
    public class Intellisense
    {
        private TextBoxBase mTextBox;
        private string [] mSource;
        /// <summary>
        /// Letters and digits typed since the last reset; it is what gets replaced on insertion.
        /// </summary>
        private string mCurrentWord;
        private ListBox mSuggestionBox;

        public TextBoxBase TextBox
        {
            get { return mTextBox; }
            set { mTextBox = value; }
        }

        /// <summary>
        /// Array.Sort sorts the given array in place, so the caller's array is reordered too and
        /// suggestions appear alphabetically.
        /// </summary>
        public string [] Source
        {
            set { mSource = value;
                  Array.Sort(mSource);
                }
        }

        /// <summary>
        /// textBox must already have a Parent, because the popup is added to the parent's controls
        /// and positioned in its coordinates.
        /// </summary>
        public Intellisense(TextBoxBase textBox, string [] source)
        {
            TextBox =  textBox;
            Source = source;
            mCurrentWord = "";

            TextBox.KeyPress += new KeyPressEventHandler(TextBox_KeyPress);
            TextBox.KeyDown += new KeyEventHandler(TextBox_KeyDown);
            TextBox.MouseClick += new MouseEventHandler(TextBox_MouseClick);
            
            mSuggestionBox = new ListBox();
            mSuggestionBox.SelectionMode = SelectionMode.One;
            mSuggestionBox.BackColor = Color.PaleGoldenrod;
            mSuggestionBox.Click += new EventHandler(mSuggestionBox_Click);

            mSuggestionBox.Hide();
            TextBox.Parent.Controls.Add(mSuggestionBox);
        }

        private void mSuggestionBox_Click(object sender, EventArgs e)
        {
            insertCurrentSelection();
        }

        private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Backspace shortens the tracked word by one character and refilters. Removing the
            // last character hides the popup instead.
            if (e.KeyChar == (char)8) // backspace
            {
                if (mCurrentWord.Length > 0)
                {
                    if (mCurrentWord.Length > 1)
                    {
                        mCurrentWord = mCurrentWord.Substring(0, mCurrentWord.Length - 1);
                        evaluateSuggestionBox();
                    }
                    else
                    {
                        mCurrentWord = "";
                        mSuggestionBox.Hide();
                    }
                }
            }
            else if (e.KeyChar == (char) 13 && mSuggestionBox.Visible && mSuggestionBox.SelectedItem != null) // enter key
            {
                // Enter only inserts when a suggestion is visible and selected; otherwise it falls
                // through as an ordinary keystroke.
                insertCurrentSelection();
                e.Handled = true;
            }
            else if (!Char.IsLetterOrDigit(e.KeyChar) && mCurrentWord.Length > 0) // no letter or digit, only continue if currentword is not empty
            {
                // A separator such as a space or punctuation ends the current word, so the next
                // letter starts a new one.
                mCurrentWord = "";
                mSuggestionBox.Hide();
            }
            else if (Char.IsLetterOrDigit(e.KeyChar)) // only letters and digits are interesting for the suggestion box
            {
                mCurrentWord += e.KeyChar;
                evaluateSuggestionBox();
            }
        }

        private void TextBox_MouseClick(object sender, MouseEventArgs e)
        {
            mCurrentWord = "";
            mSuggestionBox.Hide();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (mSuggestionBox.Visible && e.KeyCode != Keys.Back)
            {
                e.Handled = true; // prevent key from beeing catched by TextBox_KeyPress
            }

            // Caret movement while the popup is hidden means typing will resume somewhere else, so
            // the partial word is dropped.
            if (!mSuggestionBox.Visible && (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Home || e.KeyCode == Keys.End
                || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown))
            {
                mCurrentWord = "";
            }

            // Up and Down move the list selection and stop at the first and last items instead of
            // wrapping.
            if (mSuggestionBox.Visible && e.KeyCode == Keys.Up)
            {
                if (mSuggestionBox.SelectedIndex > 0)
                {
                    mSuggestionBox.SelectedIndex--;
                }
            }
            if (mSuggestionBox.Visible && e.KeyCode == Keys.Down)
            {
                if (mSuggestionBox.SelectedIndex >= 0 && mSuggestionBox.SelectedIndex < mSuggestionBox.Items.Count - 1)
                {
                    mSuggestionBox.SelectedIndex++;
                }
            }
        }

        /// <summary>
        /// Example: with text "foo ab", caret at 6, word "ab" and selection "abcdef", the code
        /// removes 2 characters at 4, inserts "abcdef" there and puts the caret at 6 - 2 + 6 = 10.
        /// </summary>
        private void insertCurrentSelection()
        {
            // Saved before Text is replaced, because the new caret position is computed from it.
            int mySelectionStart = TextBox.SelectionStart;
            string myneW = mSuggestionBox.SelectedItem.ToString();
            StringBuilder mybldr = new StringBuilder(TextBox.Text);

            mybldr.Remove(TextBox.SelectionStart - mCurrentWord.Length, mCurrentWord.Length);
            mybldr.Insert(TextBox.SelectionStart - mCurrentWord.Length, myneW);
            TextBox.Text = mybldr.ToString();

            TextBox.SelectionStart = mySelectionStart - mCurrentWord.Length + myneW.Length;

            mCurrentWord = "";
            mSuggestionBox.Hide();
        }        
        
        private void evaluateSuggestionBox()
        {
            mSuggestionBox.Items.Clear();

            foreach (string myItem in mSource)
            {
                // Case-insensitive prefix test: "Na" matches both "name" and "NAME".
                if (myItem.ToLower().StartsWith(mCurrentWord.ToLower()))
                {
                    mSuggestionBox.Items.Add(myItem);
                }
            }

            if (mSuggestionBox.Items.Count > 0)
            {
                showSuggestionBox();
            }
            else
            {
                mSuggestionBox.Hide();
            }
        }

        private void showSuggestionBox()
        {            
            // The caret position is relative to the text box, so adding its Location converts it
            // to the parent's coordinates, where the list box lives.
            Point myPos = TextBox.GetPositionFromCharIndex(TextBox.SelectionStart);

            myPos.X += TextBox.Location.X;
            myPos.Y += TextBox.Location.Y;

            myPos.Y += TextBox.Font.Height + 5;
            mSuggestionBox.Location = myPos; 

            // Height grows with the match count, for example 3 matches give 3 * 13 + 7 = 46.
            mSuggestionBox.Height = (mSuggestionBox.Items.Count * 13)+7;
            // The first match is preselected, so Enter inserts it immediately. This is safe
            // because the box is shown only when at least one item matched.
            mSuggestionBox.SetSelected(0, true);
            mSuggestionBox.BringToFront();
            mSuggestionBox.Show();
        }        
   }
}
