/*
 * A console-like window that takes a binary path, cd, or a few commands typed into a box, and
 * checks each binary by running a helper executable on a background worker. Typed names are
 * resolved against workingDirectory, which always ends in a backslash so plain concatenation forms
 * the path; dialog picks and dropped files bypass it. SymbolAnalysis picks the 32- or 64-bit
 * helper, runs it through IronProcess with output captured, and reports by exit code.
 * Worker-thread text reaches OutputBox only through OutputBoxWrite and OutputBoxWriteLine, and
 * CommandHistory feeds the up and down arrow keys.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using PublicDomain;
using System.Windows.Forms;
using System.IO;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBox = System.Windows.Forms.MessageBox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace Torrovio.Validator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Member Variables

        /// <summary>
        /// Default start folder; like every value ChangeDirectory sets, it ends in a backslash,
        /// which PerformAnalysis relies on.
        /// </summary>
        private string workingDirectory = @"C:\Windows\System32\";
        private CommandHistory history = new CommandHistory();

        #endregion

        #region main

        public MainWindow()
        {
            InitializeComponent();

            var executing = string.Empty;
            try
            {
                executing = Assembly.GetExecutingAssembly().Location;
                // The helper executables are looked up under Environment.CurrentDirectory, so the
                // process directory is moved to the folder holding this assembly. A failure is
                // only reported and the window still opens.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(executing));
            }
            catch (Exception ex)
            {
                OutputBoxWriteLine("Set current directory failed for path " + executing + "\n" + ex.Message);
            }

            Prompt.Text = workingDirectory + ">";
            DisplayAbout();
            PathBox.Focus();
        }

        #endregion

        #region Support

        /// <summary>
        /// Analyses the typed text joined to workingDirectory, e.g. C:\Windows\System32\ plus
        /// ntdll.dll force32. The joined string still carries any trailing force32 for
        /// SymbolAnalysis to split off. PathBox stays disabled until WorkerCompleted re-enables it.
        /// </summary>
        private void PerformAnalysis()
        {
            if (PathBox.Text != string.Empty)
            {
                PathBox.IsEnabled = false;
                var worker = SetupBackgroundWorker(SymbolAnalysis, WorkerCompleted);
                // The joined string is built now, so a later change to workingDirectory, as in
                // OpenFileButton_Click, does not alter this run.
                worker.RunWorkerAsync(workingDirectory + PathBox.Text);
                worker.Dispose();
            }
        }

        /// <summary>
        /// Same as the parameterless overload but takes a full path as given, with no
        /// working-directory prefix; used for dropped files.
        /// </summary>
        private void PerformAnalysis(string filename)
        {
            if (filename != string.Empty)
            {
                PathBox.IsEnabled = false;
                var worker = SetupBackgroundWorker(SymbolAnalysis, WorkerCompleted);
                worker.RunWorkerAsync(filename);
                worker.Dispose();
            }
        }

        /// <summary>
        /// Returns an unstarted worker wired to the given handlers; the caller starts it with
        /// RunWorkerAsync.
        /// </summary>
        private BackgroundWorker SetupBackgroundWorker(DoWorkEventHandler job, RunWorkerCompletedEventHandler completed)
        {
            var workerThread = new BackgroundWorker();
            workerThread.DoWork += job;
            workerThread.RunWorkerCompleted += completed;
            return workerThread;
        }

        /// <summary>
        /// Runs on the worker thread, so it touches the window only through OutputBoxWriteLine.
        /// </summary>
        private void SymbolAnalysis(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is string path)
            {
                var arguments = new List<string>(path.Split(' '));
                // The file path is the whole string if it exists, else the string minus a trailing
                // " force32" (eight characters) if that exists, else the first space-separated
                // token. E.g. C:\Windows\System32\ntdll.dll force32 is not a file, so the suffix
                // is dropped and C:\Windows\System32\ntdll.dll is used.
                var filepath = File.Exists(path) ? path
                    : path.EndsWith(" force32") && File.Exists(path.Substring(0, path.Length - 8)) ? path.Substring(0, path.Length - 8)
                    : arguments[0];
                var force32 = false;
                var is32 = false;
                
                if (File.Exists(filepath))
                {
                    // Any token equal to force32, not only a trailing one, selects the 32-bit
                    // helper.
                    if (arguments.Contains("force32"))
                    {
                        force32 = true;
                    }

                    try
                    {
                        OutputBoxWriteLine("Performing symbol analysis on " + filepath);
                        IronProcess delegateProcess;

                        var loweredPath = filepath.ToLower();

                        // A path containing both syswow64 and mshtml, compared without case,
                        // always uses the 32-bit helper; otherwise force32 chooses it, and
                        // everything else goes to the 64-bit one.
                        if (loweredPath.Contains("syswow64") && loweredPath.Contains("mshtml"))
                        {
                            delegateProcess = new IronProcess(Environment.CurrentDirectory + @"\Torrovio.Validator.Delegate.x32.exe", true);
                            OutputBoxWriteLine("Using " + Environment.CurrentDirectory + @"\Torrovio.Validator.Delegate.x32.exe");
                        }
                        else if (force32.Equals(true))
                        {
                            delegateProcess = new IronProcess(Environment.CurrentDirectory + @"\Torrovio.Validator.Delegate.x32.exe", true);
                            OutputBoxWriteLine("Using " + Environment.CurrentDirectory + @"\Torrovio.Validator.Delegate.x32.exe");
                        }
                        else
                        {
                            delegateProcess = new IronProcess(Environment.CurrentDirectory + @"\Torrovio.Validator.Delegate.x64.exe", true);
                            OutputBoxWriteLine("Using " + Environment.CurrentDirectory + @"\Torrovio.Validator.Delegate.x64.exe");
                        }

                        // The helper gets the original text, unless the file path has a space;
                        // then the path is quoted and the rest of the text appended. E.g. C:\My
                        // Dir\a.dll force32 becomes "C:\My Dir\a.dll" force32, so the helper sees
                        // the path as one argument.
                        delegateProcess.SetArgumentsRaw(filepath.Contains(" ") ? "\"" + filepath + "\"" + path.Substring(filepath.Length) : path);
                        delegateProcess.Run();

                        // Exit code 0 prints the helper's captured standard output, 2 and 1 print
                        // fixed failure lines, and any other code writes nothing.
                        if (delegateProcess.ExitCode == 0 && is32.Equals(false))
                        {
                            OutputBoxWriteLine(delegateProcess.StandardOutput);
                        }
                        else if (delegateProcess.ExitCode == 2)
                        {
                            OutputBoxWriteLine("Symbol analysis failure");
                        }
                        else if (delegateProcess.ExitCode == 1)
                        {
                            OutputBoxWriteLine("Validation failure");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures to start the helper, such as a missing executable, land here
                        // along with their message.
                        OutputBoxWriteLine("Delegate failure");
                        OutputBoxWriteLine(ex.Message);
                    }
                }
                else
                {
                    // Reached when none of the three candidate paths exists.
                    OutputBoxWriteLine("Invalid file path: " + filepath + Environment.NewLine);
                }
            }
        }

        private void OutputBoxWrite(string str)
        {
            // BeginInvoke queues the append on the UI thread without waiting, so worker threads
            // can call this; appends queued at the same priority run in call order.
            Dispatcher?.BeginInvoke(new Action(() => { OutputBox.AppendText(str); }), null);
        }

        private void OutputBoxWriteLine(string str)
        {
            Dispatcher?.BeginInvoke(new Action(() => { OutputBox.AppendText(str + Environment.NewLine); }), null);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised on the UI thread once the worker finishes; it re-enables and clears PathBox for
        /// the next command.
        /// </summary>
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OutputBox.AppendText((string) e.Result);
            PathBox.IsEnabled = true;
            PathBox.Clear();
            PathBox.Focus();
        }

        private void PathBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (PathBox.Text != string.Empty)
                {
                    // Every non-empty line is recorded, including cd, clear, help and about,
                    // before it is dispatched.
                    history.Add(PathBox.Text);
                }

                // Built-in commands match by prefix, checked in this order, so e.g. helpme shows
                // help. The cd argument is taken as it stands, with no resolution of relative
                // paths.
                if (PathBox.Text.StartsWith("cd "))
                {
                    ChangeDirectory(PathBox.Text.Substring(3));
                    PathBox.Clear();
                    PathBox.Focus();
                    return;
                }

                if (PathBox.Text.StartsWith("clear"))
                {
                    OutputBox.Clear();
                    PathBox.Clear();
                    PathBox.Focus();
                    return;
                }

                if (PathBox.Text.StartsWith("help"))
                {
                    DisplayHelp();
                    PathBox.Clear();
                    PathBox.Focus();
                    return;
                }

                if (PathBox.Text.StartsWith("about"))
                {
                    DisplayAbout();
                    PathBox.Clear();
                    PathBox.Focus();
                    return;
                }

                // Anything else is treated as a binary name relative to workingDirectory.
                PerformAnalysis();
            }
        }

        private void PathBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                PathBox.Clear();
                // The current entry is shown before the cursor moves, so the first Up press shows
                // the newest command.
                PathBox.Text = history.Show();
                PathBox.Focus();

                if (e.Key == Key.Up)
                    history.MoveUp();
                else if (e.Key == Key.Down)
                    history.MoveDown();

                // Puts the caret at the end so typing continues after the recalled command.
                PathBox.CaretIndex = PathBox.Text.Length;
            }
        }

        private void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            var openDialog = new OpenFileDialog
            {
                Title = "Select binary to validate",
                InitialDirectory = @"C:\Windows\System32",
                Filter = "Binaries (*.dll; *.exe)|*.dll;*.exe|All files (*.*)|*.*"
            };

            if (openDialog.ShowDialog() == true)
            {
                PathBox.Text = openDialog.FileName;
                // The dialog returns an absolute path, so workingDirectory is emptied for this
                // call and restored right after. The worker already holds the joined string, so
                // the restore does not affect it.
                var temporary = workingDirectory;
                workingDirectory = string.Empty;
                PerformAnalysis();
                workingDirectory = temporary;
            }
        }

        private void ShowHelpButton_Click(object sender, RoutedEventArgs e)
        {
            DisplayHelp();
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            DisplayAbout();
        }

        private void OpenDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            using (var folderBrowser = new FolderBrowserDialog())
            {
                if (folderBrowser.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
                {
                    // ChangeDirectory adds the trailing backslash the picker omits.
                    ChangeDirectory(folderBrowser.SelectedPath);
                }
            }
        }

        /// <summary>
        /// Accepts any string without checking that the folder exists, and appends a backslash when
        /// one is missing. E.g. C:\Temp becomes C:\Temp\ and the prompt shows C:\Temp\&gt;.
        /// </summary>
        private void ChangeDirectory(string directory)
        {
            workingDirectory = directory;
            if (!workingDirectory.EndsWith(@"\"))
            {
                workingDirectory += @"\";
            }
            Prompt.Text = workingDirectory + ">";
        }

        /// <summary>
        /// Keeps the newest output in view after each append.
        /// </summary>
        private void OutputBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            OutputBox.Focus();
            OutputBox.CaretIndex = OutputBox.Text.Length;
            OutputBox.ScrollToEnd();
        }

        private void OutputBox_Drop(object sender, DragEventArgs e)
        {
            string[] files = null;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
            }

            if (files == null || !files.Any())
            {
                return;
            }

            // Each dropped file starts its own worker, so several analyses can run at once.
            foreach (var file in files)
            {
                PerformAnalysis(file);
            }
        }

        private void OutputBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Marks the drag-over as handled before the text box's own handling sees it, so a file
            // drop reaches OutputBox_Drop.
            e.Handled = true;
        }

        private void ClearOutputButton_Click(object sender, RoutedEventArgs e)
        {
            OutputBox.Clear();
        }

        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Help text only; the commands it lists are handled in PathBox_OnKeyDown and by the
        /// toolbar and menu handlers.
        /// </summary>
        private void DisplayHelp()
        {
            OutputBoxWriteLine("Validator Help" + Environment.NewLine + Environment.NewLine +
                               "Validating System Binaries" + Environment.NewLine +
                               "- type name of binary and press enter" + Environment.NewLine +
                               @"    ex: ntdll.dll" + Environment.NewLine +
                               "- 'Open File' menu option" + Environment.NewLine +
                               "- 'Validate File' toolbar item" + Environment.NewLine + Environment.NewLine +

                               "Changing Directory" + Environment.NewLine +
                               "- 'cd' plus absolute directory path (cannot be relative)" + Environment.NewLine +
                               "- choose 'Change Directory' menu option or toolbar item" + Environment.NewLine + Environment.NewLine +

                               "Force 32-Bit Usage" + Environment.NewLine +
                               "- type name of binary followed by 'force32'" + Environment.NewLine +
                               "    ex: ntdll.dll force32" + Environment.NewLine +
                               "- this forces Validator to use Torrovio.Validator.Delegate.x32" + Environment.NewLine +
                               "- testing of SysWOW64 mshtml.dll requires force32 flag" + Environment.NewLine + Environment.NewLine +

                               "Command History" + Environment.NewLine +
                               "- basic support for command history similar to bash" + Environment.NewLine +
                               "- use up and down arrow keys to navigate" + Environment.NewLine + Environment.NewLine +

                               "Issues" + Environment.NewLine +
                               "- Validator still fails after installing debugging tools:" + Environment.NewLine +
                               "    - navigate to Validator directory from an admin command prompt" + Environment.NewLine +
                               "    - type 'regsvr32 msdia140.dll' and press enter" + Environment.NewLine +
                               "    - a message should appear saying the server has been registered" + Environment.NewLine +
                               "- Validator still fails after running regsvr32:" + Environment.NewLine +
                               "    - make sure the following files exist in the Validator directory:" + Environment.NewLine +
                               "    - DIA2Dump.x32.exe" + Environment.NewLine +
                               "    - DIA2Dump.x64.exe" + Environment.NewLine);
        }

        private void DisplayAbout()
        {
            OutputBoxWriteLine("Torrovio Address Resolution Validator" + Environment.NewLine +
                               "© 2019 Dalrera, Inc" + Environment.NewLine +
                               "For additional information type 'help'" + Environment.NewLine);
        }

        #endregion
    }

    #region CommandHistory

    /// <summary>
    /// A two-stack history: history holds the current entry on top with older ones below, and temp
    /// holds those stepped past with Up. E.g. after adding a then b, Up shows b and moves it to
    /// temp, and a second Up shows a and moves it too. A third Up shows a again from temp, and Down
    /// shows a and moves it back.
    /// </summary>
    public class CommandHistory
    {
        private Stack<string> history; // Past commands
        private Stack<string> temp; // Temporary reverse stack

        public CommandHistory()
        {
            history = new Stack<string>();
            temp = new Stack<string>();
        }

        public void Add(string command)
        {
            // New commands go on top of history; entries already moved into temp stay there.
            history.Push(command);
        }

        public string Show()
        {
            // Falls back to the top of temp once history is exhausted, and to empty text when both
            // stacks are empty.
            if (history.Count > 0)
            {
                return history.Peek();
            }

            if (temp.Count > 0)
            {
                return temp.Peek();
            }

            return string.Empty;
        }

        public void MoveUp()
        {
            if (history.Count > 0)
            {
                temp.Push(history.Pop());
            }
        }

        public void MoveDown()
        {
            if (temp.Count > 0)
            {
                history.Push(temp.Pop());
            }
        }
    }

    #endregion
}
