/*
 * Holds one AI chat message with its sender, text, an optional hosted control, buttons, steps,
 * references and selection settings; only Message raises a change notification, so only changes to
 * Message reach bound views through this class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Design.Models
{
	public class AIChatMessageModel : ModelBindableBase 
	{
		private string mMessage;

		/// <summary>
		/// A new GUID string is made per instance, and the private setter keeps it fixed after
		/// creation.
		/// </summary>
		public string Id { get; private set; } = Guid.NewGuid().ToString();
		
		public string Sender { get; set; }

		public string Message
		{
			get => mMessage;
			set
			{
				mMessage = value;
				RaisePropertyChanged(nameof(Message));
			}
		}

		// held as an object: a model whose field names WPF's ContentControl does not load where WPF is missing (Mono)
		private object mControl;

		public ContentControl Control
		{
			// The setter only stores ContentControl values, so this cast yields either that
			// control or null.
			get => (ContentControl)mControl;
			set => mControl = value;
		}

		public ObservableCollection<AIChatHistoryButtonModel> Buttons { get; set; } = new ObservableCollection<AIChatHistoryButtonModel>();

		public bool IsIndicator { get; set; }

		public IEnumerable<VerifyAutomationStep> Steps { get; set; }

		public UserChoiceType UserChoiceType { get; set; }

		public IEnumerable<BuddyResponseReferenceModel> References { get; set; }

		public MultiSelectOperation MultiSelectOperation { get; set; }

		public bool EnableSelection { get; set; }

		public string ColumnHeaderText { get; set; }
	}
}
