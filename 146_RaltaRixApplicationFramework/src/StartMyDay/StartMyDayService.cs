using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using RaltaRix.ApplicationFramework.StartMyDay.RoboticActivityHelper;
using RaltaRix.Interop.External.Windows;
using Torrovio.RaltaRix;

namespace RaltaRix.ApplicationFramework.StartMyDay
{
    /// <summary>
    /// The StartMyDay engine of a run: the applications of the Start My Day file (<see cref="StartMyDaySettings"/>, read at
    /// the first call), in their order, with those added since. An executable starts where local applications are
    /// allowed, a web application in its browser (else the system's), and one the project's adapter starts is handed
    /// to it through <see cref="OnStartAdapter"/>; organizing moves a started application's window to its place.
    /// </summary>
    [Service(typeof(IStartMyDayService), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class StartMyDayService : IStartMyDayService
    {
        private List<StartMyDayApplication> mApplications;
        private readonly Dictionary<StartMyDayApplication, Process> mProcesses = new Dictionary<StartMyDayApplication, Process>();

        public event EventHandler<StartMyDayApplicationEventArgs> OnStartAdapter;
        public event EventHandler StartMyDayCompleted;
        public event CancelEventHandler Organizing;
        public event EventHandler Organized;
        public event EventHandler<StartMyDayPositionSizeCancelEventArgs> ApplicationOrganizing;
        public event EventHandler<StartMyDayPositionSizeEventArgs> ApplicationOrganized;

        private List<StartMyDayApplication> Applications => mApplications ??= File.Exists(StartMyDaySettings.FileLocation)
            ? JsonConvert.DeserializeObject<List<StartMyDayApplication>>(File.ReadAllText(StartMyDaySettings.FileLocation))
            : new List<StartMyDayApplication>();

        private StartMyDayApplication Find(string friendlyNameOrPath) => Applications.FirstOrDefault(a =>
            string.Equals(a.FriendlyName, friendlyNameOrPath, StringComparison.OrdinalIgnoreCase) || string.Equals(a.Exe?.Path, friendlyNameOrPath, StringComparison.OrdinalIgnoreCase));

        public void StartMyDay()
        {
            StartApplicationsList(Applications.Select(a => a.FriendlyName).ToArray());
            OrganizeDesktop();
            StartMyDayCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void ShowDialog(out bool clickedOk)
        {
            var chosen = ShowStartDialog(out clickedOk);
            if (clickedOk)
                StartApplicationsList(chosen.Select(a => a.FriendlyName).ToArray());
        }

        /// <summary>
        /// The applications, each checked, in a list (with their paths where the settings show them); those checked when
        /// the user closes it.
        /// </summary>
        public IEnumerable<StartMyDayApplication> ShowStartDialog(out bool clickedOk)
        {
            using (var form = new Form { Text = "Start My Day", StartPosition = FormStartPosition.CenterScreen })
            {
                var list = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true };
                list.Columns.Add("Application", 200);
                if (StartMyDaySettings.ShowPathColumn)
                    list.Columns.Add("Path", 300);
                list.Items.AddRange(Applications.Select(a => new ListViewItem(new[] { a.FriendlyName, a.Exe?.Path ?? a.Web?.URL ?? a.Adapter?.Path ?? string.Empty }) { Checked = true, Tag = a }).ToArray());
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                clickedOk = form.ShowDialog() == DialogResult.OK;
                return list.CheckedItems.Cast<ListViewItem>().Select(i => (StartMyDayApplication)i.Tag).ToList();
            }
        }

        public bool StartApplication(string friendlyName) => StartApplicationsList(new[] { friendlyName });

        public bool StartApplications(params string[] friendlyNames) => StartApplicationsList(friendlyNames);

        /// <summary>
        /// Starts the named applications in their order; true if one started.
        /// </summary>
        public bool StartApplicationsList(string[] friendlyNames)
        {
            var started = false;
            foreach (var application in Applications.Where(a => friendlyNames.Contains(a.FriendlyName, StringComparer.OrdinalIgnoreCase)).ToList())
            {
                if (application.Adapter != null)
                    OnStartAdapter?.Invoke(this, new StartMyDayApplicationEventArgs(application));
                else if (application.Exe != null && StartMyDaySettings.AllowLocalApplications)
                    mProcesses[application] = Process.Start(application.Exe.Path);
                else if (application.Web != null)
                    mProcesses[application] = string.IsNullOrEmpty(application.Web.BrowserType) ? Process.Start(application.Web.URL) : Process.Start(application.Web.BrowserType, application.Web.URL);
                else
                    continue;
                started = true;
            }
            return started;
        }

        public IEnumerable<StartMyDayApplication> GetStartupApplications() => Applications.ToList();

        public bool AddExeApplication(string friendlyName, string path) => Add(new StartMyDayApplication { FriendlyName = friendlyName, Exe = new ExeApp { Path = path } });

        public bool AddWebApplication(string friendlyName, string url) => Add(new StartMyDayApplication { FriendlyName = friendlyName, Web = new WebApp { URL = url } });

        private bool Add(StartMyDayApplication application)
        {
            if (Find(application.FriendlyName) != null)
                return false;
            Applications.Add(application);
            return true;
        }

        public bool SetApplicationOrder(string friendlyNameOrPath, int index)
        {
            var application = Find(friendlyNameOrPath);
            if (application == null || index < 0 || index >= Applications.Count)
                return false;
            Applications.Remove(application);
            Applications.Insert(index, application);
            return true;
        }

        public bool SetApplicationPositionAndSize(string friendlyName, int left, int top, int width, int height)
        {
            var application = Find(friendlyName);
            if (application != null)
                application.Bounds = new Rectangle(left, top, width, height);
            return application != null;
        }

        public bool GetApplicationPositionAndSize(string friendlyName, out int left, out int top, out int width, out int height)
        {
            var bounds = Find(friendlyName)?.Bounds;
            var place = bounds ?? Rectangle.Empty;
            (left, top, width, height) = (place.Left, place.Top, place.Width, place.Height);
            return bounds != null;
        }

        public bool OrganizeDesktop()
        {
            var organizing = new CancelEventArgs();
            Organizing?.Invoke(this, organizing);
            if (organizing.Cancel)
                return false;
            Applications.ForEach(a => Organize(a));
            Organized?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool OrganizeApplication(string friendlyName) => Find(friendlyName) is StartMyDayApplication application && Organize(application);

        /// <summary>
        /// Moves the main window of an application this service started to the application's place.
        /// </summary>
        private bool Organize(StartMyDayApplication application)
        {
            if (application.Bounds is not Rectangle bounds || !mProcesses.TryGetValue(application, out var process) || process == null || process.HasExited)
                return false;
            var organizing = new StartMyDayPositionSizeCancelEventArgs(application);
            ApplicationOrganizing?.Invoke(this, organizing);
            process.Refresh();
            if (organizing.Cancel || !User.MoveWindow(process.MainWindowHandle, bounds.Left, bounds.Top, bounds.Width, bounds.Height, true))
                return false;
            ApplicationOrganized?.Invoke(this, new StartMyDayPositionSizeEventArgs(application));
            return true;
        }
    }
}
