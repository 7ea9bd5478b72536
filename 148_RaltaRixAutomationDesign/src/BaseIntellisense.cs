using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// A pop-up list on the automation designer: a text box over a list of names. Typing narrows the list to the
	/// names that start with the text after the last period, a period steps into the selected item, Enter runs the
	/// action of the derived list and Escape closes it.
	/// </summary>
	public abstract class BaseIntellisense : UserControl
	{
		#region Variables
		protected IAutomationView mView;
		/// <summary>The path typed before the current name (the text up to the last period).</summary>
		protected string mStartsWith = "";
		private readonly TextBox mTextBox = new TextBox();
		private readonly ListBox mListBox = new ListBox();
		private ArrayList mItems = new ArrayList();
		#endregion

		protected BaseIntellisense()
		{
			mTextBox.Dock = DockStyle.Top;
			mListBox.Dock = DockStyle.Fill;
			mListBox.IntegralHeight = false;
			Controls.Add(mListBox);
			Controls.Add(mTextBox);
			mTextBox.TextChanged += delegate { FilterList(); };
			mTextBox.KeyDown += TextBoxKeyDown;
			mTextBox.KeyPress += TextBoxKeyPress;
			mListBox.DoubleClick += delegate { Complete(); };
		}

		#region Methods
		public virtual void Initialize(IAutomationView view)
		{
			mView = view;
		}

		/// <summary>
		/// Shows the list at its location, filled from the top level.
		/// </summary>
		public void PopUp()
		{
			mStartsWith = "";
			PopulateIntellList(PopulateType.Type1, null);
			SetTextBox("");
			Visible = true;
			BringToFront();
			mTextBox.Focus();
		}

		protected abstract ArrayList GetList(PopulateType populateType, object selectedObject);
		protected abstract void CompleteAction();
		protected abstract bool PeriodKeyPressed(bool addPeriod);
		protected abstract string GetSelItemText();

		protected void PopulateIntellList(PopulateType populateType, object selectedObject)
		{
			mItems = GetList(populateType, selectedObject) ?? new ArrayList();
			mItems.Sort(new ListItemComparer());
			FilterList();
		}

		protected void SetTextBox(string text)
		{
			mTextBox.Text = text;
			mTextBox.SelectionStart = text.Length;
		}

		protected ListItem GetSelectedItem()
		{
			return mListBox.SelectedItem as ListItem;
		}

		/// <summary>
		/// Gets the image index of a component of the given type (0 to 2 are properties, events and methods).
		/// </summary>
		protected int GetImageIndexForType(Type type)
		{
			return 3;
		}

		private void FilterList()
		{
			string text = mTextBox.Text;
			string word = text.Substring(text.LastIndexOf('.') + 1);
			mListBox.BeginUpdate();
			mListBox.Items.Clear();
			foreach (ListItem item in mItems)
			{
				if (item.ToString().StartsWith(word, StringComparison.OrdinalIgnoreCase))
					mListBox.Items.Add(item);
			}
			if (mListBox.Items.Count > 0)
				mListBox.SelectedIndex = 0;
			mListBox.EndUpdate();
		}

		private void Complete()
		{
			if (GetSelectedItem() == null)
				return;
			SetTextBox(mStartsWith.Length > 0 ? mStartsWith + "." + GetSelItemText() : GetSelItemText());
			CompleteAction();
		}

		private void TextBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar != '.' || GetSelectedItem() == null)
				return;
			e.Handled = true;
			if (PeriodKeyPressed(true))
			{
				mStartsWith = mTextBox.Text;
				SetTextBox(mStartsWith + ".");
			}
		}

		private void TextBoxKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Enter:
					e.Handled = true;
					Complete();
					break;
				case Keys.Escape:
					e.Handled = true;
					Visible = false;
					break;
				case Keys.Down:
					e.Handled = true;
					if (mListBox.SelectedIndex < mListBox.Items.Count - 1)
						mListBox.SelectedIndex++;
					break;
				case Keys.Up:
					e.Handled = true;
					if (mListBox.SelectedIndex > 0)
						mListBox.SelectedIndex--;
					break;
			}
		}
		#endregion

		private class ListItemComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.Compare(x?.ToString(), y?.ToString(), StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
