using System;
using System.Windows.Forms;

using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// The target of a button window with a check state (check box, radio button): the state is read and set with
	/// BM_GETCHECK and BM_SETCHECK; the button style tells whether it checks itself and has a third state.
	/// </summary>
	public class CheckControl : Control, ICheckControlTarget
	{
		private const int BM_GETCHECK = 0x00F0;
		private const int BM_SETCHECK = 0x00F1;
		private const int BST_UNCHECKED = 0x0000;
		private const int BST_CHECKED = 0x0001;
		private const int BST_INDETERMINATE = 0x0002;
		private const int BS_TYPEMASK = 0x000F;
		private const int BS_AUTOCHECKBOX = 0x0003;
		private const int BS_3STATE = 0x0005;
		private const int BS_AUTO3STATE = 0x0006;
		private const int BS_AUTORADIOBUTTON = 0x0009;

		private static readonly object CheckedChangedEvent = new object();
		private static readonly object CheckStateChangedEvent = new object();

		public bool AutoCheck
		{
			get
			{
				int type = Style & BS_TYPEMASK;
				return type == BS_AUTOCHECKBOX || type == BS_AUTO3STATE || type == BS_AUTORADIOBUTTON;
			}
		}

		public bool ThreeState
		{
			get
			{
				int type = Style & BS_TYPEMASK;
				return type == BS_3STATE || type == BS_AUTO3STATE;
			}
		}

		public bool Checked
		{
			get { return CheckState != CheckState.Unchecked; }
			set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
		}

		public virtual CheckState CheckState
		{
			get
			{
				switch (SendMessage(BM_GETCHECK, 0, 0))
				{
					case BST_CHECKED:
						return CheckState.Checked;
					case BST_INDETERMINATE:
						return CheckState.Indeterminate;
					default:
						return CheckState.Unchecked;
				}
			}
			set
			{
				CheckState old = CheckState;
				if (old == value)
					return;

				int state = value == CheckState.Checked ? BST_CHECKED
					: value == CheckState.Indeterminate ? BST_INDETERMINATE : BST_UNCHECKED;
				SendMessage(BM_SETCHECK, state, 0);

				FireEvent(CheckStateChangedEvent, EventArgs.Empty);
				if ((old == CheckState.Unchecked) != (value == CheckState.Unchecked))
					FireEvent(CheckedChangedEvent, EventArgs.Empty);
			}
		}

		public event EventHandler CheckedChanged
		{
			add { AddEventHandler(CheckedChangedEvent, value); }
			remove { RemoveEventHandler(CheckedChangedEvent, value); }
		}

		public event EventHandler CheckStateChanged
		{
			add { AddEventHandler(CheckStateChangedEvent, value); }
			remove { RemoveEventHandler(CheckStateChangedEvent, value); }
		}
	}
}
