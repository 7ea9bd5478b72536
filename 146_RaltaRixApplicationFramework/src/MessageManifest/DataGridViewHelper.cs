/*
 * Builds and sizes the six columns of a message grid, giving each a fixed fraction of the grid's
 * width. SetupHeader adds the columns in order and binds each to an item property through
 * DataPropertyName. ResizeGrid applies the same fractions again by column name. When a
 * MessageEditingControl is open, ResizeGrid also lays out its text box and button again against
 * the message column's current cell rectangle. GetColumnCellRectangle supplies that rectangle to
 * both ResizeGrid and MessageCell.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.ApplicationFramework.MessageManifest
{
    internal class DataGridViewHelper
    {
        #region Class Members

        /// <summary>
        /// These are fractions of the grid width: five columns at 0.12 and the message column at
        /// 0.40 add up to 1.00, so the columns span the whole grid before truncation.
        /// </summary>
        private const double CODE_COLUMN_WIDTH = .12;
        private const double CAPTION_COLUMN_WIDTH = .12;
        private const double BUTTON_COLUMN_WIDTH = .12;
        private const double ICON_COLUMN_WIDTH = .12;
        private const double DEFAULT_BUTTON_COLUMN_WIDTH = .12;
        private const double MESSAGE_COLUMN_WIDTH = .40;

        /// <summary>
        /// These names are the keys ResizeGrid switches on and GetColumnCellRectangle looks up; a
        /// column added under any other name is never resized.
        /// </summary>
        public const string CODE_COLUMN_NAME = "CodeColumn";
        public const string CAPTION_COLUMN_NAME = "CaptionColumn";
        public const string BUTTON_COLUMN_NAME = "ButtonColumn";
        public const string ICON_COLUMN_NAME = "IconColumn";
        public const string DEFAULT_BUTTON_COLUMN_NAME = "DecaultButtonColumn";
        public const string MESSAGE_COLUMN_NAME = "MessageColumn";

        #endregion

        #region Class Methods

        public static Rectangle GetColumnCellRectangle(DataGridView dataGridView, string columnName)
        {
            // The name indexer gives null for an unknown name, which falls through to the
            // exception below.
            DataGridViewColumn column = dataGridView.Columns[columnName];

            if (column != null)
            {
                int columnIndex = column.Index;

                // Row 0 measures the column. With cutOverflow true, only the displayed part of the
                // cell counts, so a column partly scrolled out of view reports a narrower width.
                return dataGridView.GetCellDisplayRectangle(columnIndex, 0, true);
            }

            throw new ApplicationException("DataGridViewHelper.GetColumnCellRectangle() - column is null");
        }

        #endregion

        #region Constructor

        public DataGridViewHelper()
        {
        }

        #endregion

        /// <summary>
        /// Each call appends six more columns, so calling it twice on one grid yields twelve;
        /// widths come from the grid's current Width.
        /// </summary>
        public static void SetupHeader(DataGridView dataGridView)
        {
            // Example: for a grid 500 pixels wide, (int)(500 * 0.12) gives this column 60 pixels,
            // and the message column later gets 200.
            var codeColumn = new DataGridViewTextBoxColumn
            {
                HeaderText = "Code",
                ValueType = typeof(string),
                SortMode = DataGridViewColumnSortMode.Automatic,
                DataPropertyName = "Code",
                Width = (int)(dataGridView.Width * CODE_COLUMN_WIDTH),
                Name = CODE_COLUMN_NAME
            };

            dataGridView.Columns.Add(codeColumn);

            var captionColumn = new DataGridViewTextBoxColumn
            {
                HeaderText = "Caption",
                ValueType = typeof(string),
                SortMode = DataGridViewColumnSortMode.Automatic,
                DataPropertyName = "Caption",
                Width = (int)(dataGridView.Width * CAPTION_COLUMN_WIDTH),
                Name = CAPTION_COLUMN_NAME
            };

            dataGridView.Columns.Add(captionColumn);

            // Combo columns list every value of their enum as DataSource; DisplayStyle Nothing
            // draws the cell without a drop-down button until it is edited.
            var buttonColumn = new DataGridViewComboBoxColumn
            {
                HeaderText = "Button",
                ValueType = typeof(MessageBoxButtons),
                SortMode = DataGridViewColumnSortMode.Automatic,
                DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing,
                DataPropertyName = "MessageBoxButton",
                DataSource = Enum.GetValues(typeof(MessageBoxButtons)),
                Width = (int)(dataGridView.Width * BUTTON_COLUMN_WIDTH),
                Name = BUTTON_COLUMN_NAME
            };

            dataGridView.Columns.Add(buttonColumn);

            var iconColumn = new DataGridViewComboBoxColumn
            {
                HeaderText = "Icon",
                ValueType = typeof(RaltaRixMessageBoxIcon),
                SortMode = DataGridViewColumnSortMode.Automatic,
                DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing,
                DataPropertyName = "MessageBoxIcon",
                DataSource = Enum.GetValues(typeof(RaltaRixMessageBoxIcon)),
                Width = (int)(dataGridView.Width * ICON_COLUMN_WIDTH),
                Name = ICON_COLUMN_NAME
            };

            dataGridView.Columns.Add(iconColumn);

            var defaultButtonColumn = new DataGridViewComboBoxColumn
            {
                HeaderText = "Default Button",
                ValueType = typeof(MessageBoxDefaultButton),
                SortMode = DataGridViewColumnSortMode.Automatic,
                DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing,
                DataPropertyName = "MessageBoxDefaultButton",
                DataSource = Enum.GetValues(typeof(MessageBoxDefaultButton)),
                Width = (int)(dataGridView.Width * DEFAULT_BUTTON_COLUMN_WIDTH),
                Name = DEFAULT_BUTTON_COLUMN_NAME
            };

            dataGridView.Columns.Add(defaultButtonColumn);

            // MessageColumn makes this column use MessageCell, whose editing control adds a button
            // that opens a dialog for the message text.
            var messageColumn = new MessageColumn
            {
                HeaderText = "Message",
                ValueType = typeof(string),
                SortMode = DataGridViewColumnSortMode.Automatic,
                DataPropertyName = "Message",
                Width = (int)(dataGridView.Width * MESSAGE_COLUMN_WIDTH),
                Name = MESSAGE_COLUMN_NAME
            };

            dataGridView.Columns.Add(messageColumn);
        }

        public static void ResizeGrid(DataGridView dataGridView)
        {
            if (dataGridView == null)
            {
                throw new ArgumentNullException("dataGridView");
            }

            // Recomputes each known column from the grid's present width, and columns with other
            // names keep their width. Truncation can leave pixels uncovered: width 333 gives 39 *
            // 5 + 133 = 328.
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                switch (column.Name)
                {
                    case CODE_COLUMN_NAME:
                        {
                            column.Width = (int)(dataGridView.Width * CODE_COLUMN_WIDTH);
                            break;
                        }
                    case CAPTION_COLUMN_NAME:
                        {
                            column.Width = (int)(dataGridView.Width * CAPTION_COLUMN_WIDTH);
                            break;
                        }
                    case BUTTON_COLUMN_NAME:
                        {
                            column.Width = (int)(dataGridView.Width * BUTTON_COLUMN_WIDTH);
                            break;
                        }
                    case ICON_COLUMN_NAME:
                        {
                            column.Width = (int)(dataGridView.Width * ICON_COLUMN_WIDTH);
                            break;
                        }
                    case DEFAULT_BUTTON_COLUMN_NAME:
                        {
                            column.Width = (int)(dataGridView.Width * DEFAULT_BUTTON_COLUMN_WIDTH);
                            break;
                        }
                    case MESSAGE_COLUMN_NAME:
                        {
                            column.Width = (int)(dataGridView.Width * MESSAGE_COLUMN_WIDTH);
                            break;
                        }
                }
            }

            // Only an open MessageEditingControl needs its children laid out again; any other
            // editing control, or none, ends the method here.
            var editingControl = dataGridView.EditingControl as MessageEditingControl;

            if (editingControl == null)
            {
                return;
            }

            Rectangle columnRect = GetColumnCellRectangle(dataGridView, MESSAGE_COLUMN_NAME);
            // Keeps the button flush right: the text box takes the cell width minus the button
            // width, and the button starts where the text box ends.
            editingControl.TextBox.Width = columnRect.Width - editingControl.Button.Width;
            editingControl.Button.Location = new Point(editingControl.TextBox.Width, 0);
        }
    }
}
