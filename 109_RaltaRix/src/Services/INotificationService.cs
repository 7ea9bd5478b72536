/*
 * User notification contract covering messages, errors, exceptions and modal forms. Methods that
 * return a DialogResult also take a defaultResult, and the service exposes a read-only Silent
 * flag.
 */
using System;
using System.Windows.Forms;

namespace RaltaRix.Services
{
	public interface INotificationService
	{
		bool Silent { get; }
		/// <summary>
		/// Shows a form and returns its DialogResult, given a defaultResult.
		/// </summary>
		DialogResult ShowDialog(Form form, DialogResult defaultResult);
		void ShowError(string message);
		void ShowError(string message, string caption);
		void ShowMessage(string message);
		void ShowMessage(string message, string caption);
		/// <summary>
		/// Message overload with buttons that returns a DialogResult, again taking a defaultResult.
		/// </summary>
		DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons, DialogResult defaultResult);
		void ShowException(Exception exception);
		void ShowException(Exception exception, string caption);
		void ShowException(string message);
		void ShowException(string message, string caption);
	}
}
