/*
 * Holds interrogation settings (two web page and document option pairs, a list of modes and a
 * selected mode) either in private fields or on an attached form. While InterrogationForm is null,
 * every accessor reads and writes the fields below. Once a form is assigned, every accessor goes
 * to the form instead. Calls made off the form's thread are marshalled: getters use a blocking
 * Dispatcher.Invoke and re-enter themselves on the UI thread, while setters and mode changes use
 * BeginInvoke and return before the form changes. mModesLock guards mode access on both routes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;

namespace RaltaRix.Adapters.Design.Interrogation
{
    public class InterrogationOptions
    {
        /// <summary>
        /// Every accessor's null check picks between local fields and this form, so assigning it
        /// switches storage; as an auto-property it carries no earlier local values over to the
        /// form.
        /// </summary>
        public InterrogationForm InterrogationForm { get; set; }

        public bool ShowCreateGlobalWebPage { get { return GetShowCreateGlobalWebPage(); } set { SetShowCreateGlobalWebPage(value); } }
        bool mShowCreateGlobalWebPage = false;
        /// <summary>
        /// Read-only with no backing field: without a form it falls back to a constant in
        /// GetCreateGlobalWebPage.
        /// </summary>
        public bool CreateGlobalWebPage { get { return GetCreateGlobalWebPage(); } }

        public bool ShowCreateGlobalDocument { get { return GetShowCreateGlobalDocument(); } set { SetShowCreateGlobalDocument(value); } }
        bool mShowCreateGlobalDocument = false;
        public bool CreateGlobalDocument { get { return GetCreateGlobalDocument(); } }

        /// <summary>
        /// Shared by the local mode list, the local selected mode and the form's mode calls, so
        /// threads reading or changing modes take turns.
        /// </summary>
        readonly object mModesLock = new object();
        List<string> mModeStrings = new List<string>();
        string mSelectedMode = "";
        public string SelectedMode { get { return GetSelectedMode(); } set { SetSelectedMode(value); } }
        public string[] Modes { get { return GetModes(); } }
        /// <summary>
        /// Without a form, the mode is added to the local list unless an equal string is already
        /// there, so adding "Edit" twice leaves one entry. With a form, a call from another thread
        /// is queued to the UI thread and re-enters this method there.
        /// </summary>
        public void AddMode(string mode)
        {
            if (this.InterrogationForm == null)
            {
                lock (mModesLock)
                {
                    if (!mModeStrings.Any(m => m == mode))
                        mModeStrings.Add(mode);
                }
                return;
            }

            // BeginInvoke does not wait, so a Modes read right after this call on the same worker
            // thread may not yet see the new mode.
            if (this.InterrogationForm.InvokeRequired == true)
                this.InterrogationForm.Dispatcher.BeginInvoke(() => { this.AddMode(mode); }, new object[] { });
            else
            {
                lock (mModesLock)
                {
                    this.InterrogationForm.AddMode(mode);
                }
            }
        }

        /// <summary>
        /// Locally, removing an absent mode does nothing; List.Remove drops only the first match,
        /// which is the only one because AddMode keeps local entries unique.
        /// </summary>
        public void RemoveMode(string mode)
        {
            if (this.InterrogationForm == null)
            {
                lock (mModesLock)
                {
                    if (mModeStrings.Any(m => m == mode))
                        mModeStrings.Remove(mode);
                }
                return;
            }

            if (this.InterrogationForm.InvokeRequired == true)
                this.InterrogationForm.Dispatcher.BeginInvoke(() => { this.RemoveMode(mode); }, new object[] { });
            else
            {
                lock (mModesLock)
                {
                    this.InterrogationForm.RemoveMode(mode);
                }
            }
        }

        /// <summary>
        /// From a worker thread the delegate calls this method again on the UI thread, where
        /// InvokeRequired is false, and the assignment inside the delegate carries the value back
        /// to show.
        /// </summary>
        private bool GetShowCreateGlobalWebPage()
        {
            if (this.InterrogationForm == null)
                return mShowCreateGlobalWebPage;

            var show = false;
            if (this.InterrogationForm.InvokeRequired == true)
                this.InterrogationForm.Dispatcher.Invoke(delegate { return show = this.GetShowCreateGlobalWebPage(); });
            else
            {
                show = this.InterrogationForm.ShowCreateGlobalWebPageOption;
            }

            return show;
        }

        private void SetShowCreateGlobalWebPage(bool show)
        {
            if (this.InterrogationForm == null)
            {
                mShowCreateGlobalWebPage = show;
                return;
            }

            if (this.InterrogationForm.InvokeRequired == true)
                this.InterrogationForm.Dispatcher.BeginInvoke(() => { this.SetShowCreateGlobalWebPage(show); }, new object[] { });
            else
            {
                this.InterrogationForm.ShowCreateGlobalWebPageOption = show;
            }
        }

        /// <summary>
        /// With no form this reports true, while GetCreateGlobalDocument reports false; neither has
        /// a local field, so nothing set beforehand changes these defaults.
        /// </summary>
        private bool GetCreateGlobalWebPage()
        {
            if (this.InterrogationForm == null)
                return true;

            var option = false;
            if (this.InterrogationForm.InvokeRequired == true)
                this.InterrogationForm.Dispatcher.Invoke(delegate { return option = this.GetCreateGlobalWebPage(); });
            else
            {
                option = this.InterrogationForm.CreateGlobalWebPage;
            }

            return option;
        }

        private bool GetShowCreateGlobalDocument()
        {
            if (this.InterrogationForm == null)
                return mShowCreateGlobalDocument;

            var show = false;
            if (this.InterrogationForm.InvokeRequired == true)
                this.InterrogationForm.Dispatcher.Invoke(delegate { return show = this.GetShowCreateGlobalDocument(); });
            else
            {
                show = this.InterrogationForm.ShowCreateGlobalDocumentOption;
            }

            return show;
        }

        private void SetShowCreateGlobalDocument(bool show)
        {
            if (this.InterrogationForm == null)
            {
                mShowCreateGlobalDocument = show;
                return;
            }

            if (this.InterrogationForm.InvokeRequired == true)
                this.InterrogationForm.Dispatcher.BeginInvoke(() => { this.SetShowCreateGlobalDocument(show); }, new object[] { });
            else
            {
                this.InterrogationForm.ShowCreateGlobalDocumentOption = show;
            }
        }

        private bool GetCreateGlobalDocument()
        {
            if (this.InterrogationForm == null)
                return false;

            var option = false;
            if (this.InterrogationForm.InvokeRequired == true)
                this.InterrogationForm.Dispatcher.Invoke(delegate { return option = this.GetCreateGlobalDocument(); });
            else
            {
                option = this.InterrogationForm.CreateGlobalDocument;
            }

            return option;
        }

        /// <summary>
        /// Locally returns a copy, so callers cannot change the list through it or see later
        /// additions; with a form, the form's ModeItems array is returned as given.
        /// </summary>
        private string[] GetModes()
        {
            if (this.InterrogationForm == null)
            {
                lock (mModesLock)
                    return mModeStrings.ToArray();
            }

            string[] modes = null;
            if (this.InterrogationForm.InvokeRequired == true)
                this.InterrogationForm.Dispatcher.Invoke(delegate { return modes = this.GetModes(); });
            else
            {
                lock (mModesLock)
                    modes = this.InterrogationForm.ModeItems;
            }

            return modes;
        }

        private string GetSelectedMode()
        {
            if (this.InterrogationForm == null)
            {
                lock (mModesLock)
                    return mSelectedMode;
            }

            string selected = null;
            if (this.InterrogationForm.InvokeRequired == true)
                this.InterrogationForm.Dispatcher.Invoke(delegate { return selected = this.GetSelectedMode(); });
            else
            {
                lock (mModesLock)
                    selected = this.InterrogationForm.SelectedMode;
            }

            return selected;
        }

        /// <summary>
        /// Locally the string is stored with no check that it is in the mode list; with a form, it
        /// goes through SelectMode on the UI thread, queued without waiting when called from
        /// another thread.
        /// </summary>
        private void SetSelectedMode(string value)
        {
            if (this.InterrogationForm == null)
            {
                lock (mModesLock)
                    mSelectedMode = value;
                return;
            }

            if (this.InterrogationForm.InvokeRequired == true)
                this.InterrogationForm.Dispatcher.BeginInvoke(() => { this.SetSelectedMode(value); }, new object[] { });
            else
            {
                lock (mModesLock)
                {
                    this.InterrogationForm.SelectMode(value);
                }
            }
        }
    }
}
