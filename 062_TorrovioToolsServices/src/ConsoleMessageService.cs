using System;
using System.IO;
using System.Windows.Forms;

using Torrovio.Core.Shared.Services;
using Torrovio.Shared;

namespace Torrovio.Tools.Services
{
    /// <summary>
    /// The message service of the command-line tools: a tool has no window to show a message box in, so
    /// messages and errors are written to the standard error stream (the standard output holds the tools'
    /// reports) and a question is answered on the standard input (y or yes confirms; the end of the input
    /// cancels).
    /// </summary>
    public class ConsoleMessageService : IMessageService, ILegacyMessageService
    {
        private readonly TextWriter mOutput;
        private readonly TextReader mInput;

        public ConsoleMessageService()
            : this(Console.Error, Console.In)
        {
        }

        public ConsoleMessageService(TextWriter output, TextReader input)
        {
            mOutput = output;
            mInput = input;
        }

        public string Caption => Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);

        public void ShowError(string message)
        {
            mOutput.WriteLine($"{Caption} error: {message}");
        }

        public void ShowError(string category, Exception ex)
        {
            ShowError(category, ex, ex?.Message);
        }

        public void ShowError(string category, Exception ex, string message)
        {
            ShowError(string.IsNullOrEmpty(category) ? message : $"{category}: {message}");
        }

        public void ShowMessage(string message)
        {
            ShowMessage(message, Caption);
        }

        public void ShowMessage(string message, string caption)
        {
            mOutput.WriteLine($"{caption}: {message}");
        }

        public bool ShowMessageConfirmation(string message)
        {
            return ShowMessageConfirmation(message, Caption, out _);
        }

        public bool ShowMessageConfirmation(string message, out bool canceled)
        {
            return ShowMessageConfirmation(message, Caption, out canceled);
        }

        public bool ShowMessageConfirmation(string message, string caption)
        {
            return ShowMessageConfirmation(message, caption, out _);
        }

        public bool ShowMessageConfirmation(string message, string caption, out bool canceled)
        {
            mOutput.Write($"{caption}: {message} (y/n) ");
            var answer = mInput.ReadLine();
            mOutput.WriteLine();
            canceled = answer == null;
            answer = answer?.Trim();
            return string.Equals(answer, "y", StringComparison.OrdinalIgnoreCase) || string.Equals(answer, "yes", StringComparison.OrdinalIgnoreCase);
        }

        public DialogResult ShowMessage(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
        {
            if (buttons == MessageBoxButtons.OK)
            {
                ShowMessage(message, caption);
                return DialogResult.OK;
            }

            bool yes = ShowMessageConfirmation(message, caption, out bool canceled);
            bool okCancel = buttons == MessageBoxButtons.OKCancel;
            if (canceled)
            {
                return buttons == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.Cancel;
            }
            return yes ? (okCancel ? DialogResult.OK : DialogResult.Yes) : (okCancel ? DialogResult.Cancel : DialogResult.No);
        }

        public DialogResult ShowInput(string message, string title, string defaultValue, out string inputValue)
        {
            mOutput.Write($"{title}: {message} [{defaultValue}] ");
            var answer = mInput.ReadLine();
            mOutput.WriteLine();
            if (answer == null)
            {
                inputValue = null;
                return DialogResult.Cancel;
            }
            inputValue = answer.Length == 0 ? defaultValue : answer;
            return DialogResult.OK;
        }
    }
}
