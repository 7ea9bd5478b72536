/*
 * Plain data for one AI chat history button: its texts, the command or action it runs, highlight
 * colours and nested suggestions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Input;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Design.Models
{
	[DebuggerDisplay("{Content}")]
	public class AIChatHistoryButtonModel: ModelBindableBase
	{
		public string Content { get; set; }
		
		public string SelectedContent { get; set; }

		public string Description { get; set; }

		public ICommand Command { get; set; }

		public AIChatHistoryButtonType Type { get; set; }

		public Action ButtonAction { get; set; }

		public Color HighlightColor { get; set; }

		public Color HighlightTextColor { get; set; }

		/// <summary>
		/// Starts as an empty list, so callers can enumerate it without a null check.
		/// </summary>
		public IEnumerable<AIChatHistoryButtonModel> MoreSuggestions { get; set; } = new List<AIChatHistoryButtonModel>();
	}
}
