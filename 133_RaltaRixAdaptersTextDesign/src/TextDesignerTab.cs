/*
 * Hosts a text designer next to a list of the match rules that belong to the screen currently
 * selected in the designer. Selection changes pick a BaseScreen (directly, or as the parent of a
 * selected field or region), move the Created, Destroyed and Attaching subscriptions onto it, and
 * rebuild the list. Adapter start and stop, screen events and the save menu items all funnel into
 * RebuildMatchRules or RefreshMatchRules, which compute match results against the live session
 * screen when connected. Initialize must run before any of this, because it fetches the services
 * and the adapter that every other method reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Drawing;

using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Text;
using RaltaRix.Adapters.Text.Automation;
using RaltaRix.Adapters.Text.Matching;
using RaltaRix.Adapters.Text.Targets;

namespace RaltaRix.Adapters.Text.Design
{
    /// <summary>
    /// Displays a textarea and a listview which is populated when the selectionservice notes a change to 
    /// the primary selection with the matchrules and results attached to the screen that contains the primaryselection.
    /// </summary>
    [ToolboxItem(false)]
    public partial class TextDesignerTab : UserControl, IAdapterDesignerControlTab
    {
        /// <summary>
        /// Set in Initialize; OnSelectionChanged reads PrimarySelection from it, and Dispose
        /// unhooks it.
        /// </summary>
        ISelectionService mSelectionService;
        IDesignerHost mDesignerHost;
        /// <summary>
        /// Null if the adapter passed to Initialize is not an ITextAdapter; the rest of the class
        /// dereferences it without checking.
        /// </summary>
        ITextAdapter mAdapter;
        IDesignerShell mDesignerShell;
        /// <summary>
        /// The screen whose match rules are listed; it is the only screen this control subscribes
        /// to, and it is swapped in OnSelectionChanged.
        /// </summary>
        RaltaRix.Adapters.Text.Automation.BaseScreen mSelectedBaseScreen;
        /// <summary>
        /// Its image order sets the ImageIndex values used throughout: 0 is Matched, 1 NotMatched,
        /// 2 Unknown.
        /// </summary>
        ImageList milMatchImages;
        IInterrogationService mInterrogationService;
        /// <summary>
        /// Holds the interrogation started in OnAdapterStarted until StartInterrogationCallback
        /// awaits it and clears it.
        /// </summary>
        Task mStartupTask;

        private delegate bool StartInterrogationDelegate(bool showForm, bool showErrors);

        /// <summary>
        /// Tracks whether the shell is in its Designing state; it gates the Delete item in the
        /// match rule context menu.
        /// </summary>
        bool mDesigning = true;

        #region Construction/Destruction
        public TextDesignerTab()
        {
            InitializeComponent();

            milMatchImages = new ImageList();
            // Pixels in this colour are drawn transparent in the status icons.
            milMatchImages.TransparentColor = System.Drawing.Color.Magenta;
            milMatchImages.Images.Add("Matched", RaltaRix.Adapters.Text.Design.Properties.Resources.Matched);
            milMatchImages.Images.Add("NotMatched", RaltaRix.Adapters.Text.Design.Properties.Resources.NotMatched);
            milMatchImages.Images.Add("Unknown", RaltaRix.Adapters.Text.Design.Properties.Resources.Unknown);
            // The list shows the status icon of each row from this image list, keyed by
            // ImageIndex.
            lvMatchRules.SmallImageList = milMatchImages;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            if (disposing)
            {
                if (this.mSelectionService != null)
                {
                    // Unhooking keeps the shared selection service from holding and calling back
                    // into this disposed control.
                    this.mSelectionService.SelectionChanged -= OnSelectionChanged;
                    this.mSelectionService = null;
                }


                if (components != null)
                {
                    components.Dispose();
                }

                // Unhook from mDesignerShell
                if (this.mDesignerShell != null)
                {
                    this.mDesignerShell.StateChange -= DesignerShell_StateChange;
                    this.mDesignerShell = null;
                }
                this.mAdapter = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region IDesignerScreenControl Members
        /// <summary>
        /// Initializes this UserControl providing an IAdapterService reference.
        /// </summary>
        /// <param name="adapter"></param>
        public void Initialize(RaltaRix.Adapters.IAdapter adapter)
        {
            // The cast result becomes the field that later adapter event subscriptions and
            // connection checks use.
            this.mAdapter = adapter as ITextAdapter;
            this.mSelectionService = (ISelectionService)adapter.Site.GetService(typeof(ISelectionService));
            this.mDesignerHost = (IDesignerHost)adapter.Site.GetService(typeof(IDesignerHost));
            this.mSelectionService.SelectionChanged += OnSelectionChanged;

            mAdapter.Started += OnAdapterStarted;
            mAdapter.Stopped += OnAdapterStopped;

            if (this.textDesignerControl != null)
            {
                this.textDesignerControl.Initialize(adapter as RaltaRix.Adapters.Text.ITextAdapter, this);
            }

            // Both service lookups below throw when a service is missing, by which time the
            // selection and adapter events are already hooked.
            this.mInterrogationService = mAdapter.Site.GetService(typeof(IInterrogationService)) as IInterrogationService;

            if (this.mInterrogationService == null)
            {
                throw new ServiceNotAvailableException(typeof(IInterrogationService));
            }

            this.mDesignerShell = adapter.Site.GetService(typeof(IDesignerShell)) as IDesignerShell;
            if (this.mDesignerShell == null)
            {
                throw new ServiceNotAvailableException(typeof(IDesignerShell));
            }
            // Seeds the state from the shell's current state; afterwards DesignerShell_StateChange
            // keeps it up to date.
            this.mDesigning = this.mDesignerShell.State == DesignerShellState.Designing;
            this.mDesignerShell.StateChange += DesignerShell_StateChange;

        }
        #endregion

        #region IAdapterDesignerControlTab Members
        /// <summary>
        /// Gets the text to be displayed on the tab.
        /// </summary>
        /// <returns></returns>
        public string GetTabText(RaltaRix.Adapters.IAdapter adapter)
        {
            // The adapter argument is not used; every adapter gets the same caption.
            return "SESSION";
        }

        #endregion
        #region menu handling
	    /// <summary>
		/// Enables/disables menu items in mnuContext.
		/// </summary>
		/// <param name="enable"></param>
		public void EnableMenu(bool enable)
		{
			// The Select Field item is not toggled here; only these four save items follow the
			// flag.
			this.mniSaveField.Enabled = enable;
			this.mniSaveRegion.Enabled = enable;
			this.mniSaveMatch.Enabled = enable;
            this.mniSavePartialScreen.Enabled = enable;
		}

        /// <summary>
        /// Update the designer and possibly match rules when the selection changes
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            //make UI reflect text object that has changed....
            if (mSelectionService.PrimarySelection == null)
            {
                // A cleared selection leaves the current screen and its list as they were.
                return;
            }

            Automation.BaseScreen baseScreen = null;

            object primarySelection = mSelectionService.PrimarySelection;

            // If this is a field or region, get the BaseScreen
            if (primarySelection is RaltaRix.Adapters.Text.Automation.Region || primarySelection is Automation.Field)
            {
                // Fields and regions report their screen through IControl.Parent; a parent that is
                // not a BaseScreen yields null and the method returns below.
                baseScreen = ((IControl)primarySelection).Parent as Automation.BaseScreen;
            }
            else if (primarySelection is Automation.BaseScreen)
            {
                baseScreen = primarySelection as Automation.BaseScreen;
            }
            else if (primarySelection is ITextAdapter)
            {
                // Selecting the adapter itself never sets baseScreen, so the listed screen stays
                // as it was.
                if (this.mSelectedBaseScreen == null || this.mSelectedBaseScreen.IsCreated)
                    return;
            }

            // we don't have a screen any more, or we did have one and something else got selected
            if (baseScreen == null)
            {
                return;
            }

            // Reselecting the same screen skips the resubscribe and only rebuilds, so each handler
            // stays attached once.
            if (baseScreen != mSelectedBaseScreen)
            {
                if (this.mSelectedBaseScreen != null)
                {
                    this.mSelectedBaseScreen.Created -= OnScreenCreated;
                    this.mSelectedBaseScreen.Destroyed -= OnScreenDestroyed;
                    this.mSelectedBaseScreen.Attaching -= OnAttaching;
                }
                baseScreen.Created += OnScreenCreated;
                baseScreen.Destroyed += OnScreenDestroyed;
                baseScreen.Attaching += OnAttaching;
                this.mSelectedBaseScreen = baseScreen;
            }

            // Runs for every selection that resolves to a screen, including a field or region on
            // the screen already shown.
            RebuildMatchRules();
        }

        private void OnAdapterStarted(object sender, EventArgs e)
        {
            // This will get match rules that are Globally added, such as Implicit MatchRules.
            RebuildMatchRules();

            // Interrogation runs on a pool thread with both flags true, so the handler returns
            // without waiting for it.
            this.mStartupTask = Task.Run(() => { this.mInterrogationService.StartInterrogation(true, true); });
            // The continuation receives the finished task, which StartInterrogationCallback
            // accepts as an IAsyncResult.
            mStartupTask.ContinueWith(this.StartInterrogationCallback);
        }

        private void OnAttaching(object sender, EventArgs e)
        {
            // Attaching only recolours the existing rows instead of rebuilding the list.
            RefreshMatchRules();
        }

        /// <summary>
        /// Because it is async void, its exceptions must not escape; the catch reports them
        /// instead.
        /// </summary>
        private async void StartInterrogationCallback(IAsyncResult result)
        {
            try
            {             
                if (mStartupTask != null)
                {
                    // Awaiting the finished task rethrows any exception from StartInterrogation,
                    // which lands in the catch below.
                    await this.mStartupTask;
                    mStartupTask.Dispose();
                    mStartupTask = null;

                    // BeginInvoke queues the focus change onto the control's own thread rather
                    // than running it on the continuation's thread.
                    BeginInvoke(
                        new MethodInvoker(OnInterrogationStarted));


                }
            }
            catch (Exception ex)
            {                
                Diagnostic.ExceptionReport(ex);                
            }
            
        }

        private void OnInterrogationStarted()
        {
            textDesignerControl.Focus();
        }

        private void OnAdapterStopped(object sender, EventArgs e)
        {
            // This will remove match rules that are Globaly added, such as Implicit MatchRules.
            RebuildMatchRules();
        }


        private void OnScreenCreated(object sender, EventArgs e)
        {
            RebuildMatchRules();
        }


        private void OnScreenDestroyed(object sender, EventArgs e)
        {
            // This will get match rules that are Globally added, such as Implicit MatchRules.
            RebuildMatchRules();
        }

        private void DesignerShell_StateChange(object sender, StateChangeEventArg e)
        {
            // Any state other than Designing disables rule deletion through mDesigning.
            if (e.CurrentState == DesignerShellState.Designing)
                this.mDesigning = true;
            else
                this.mDesigning = false;
        }

        private void RefreshMatchRules()
        {
            // Adapter and screen events may call this; the work is in RefreshMatchRulesInvoke,
            // which is handed to SafeInvokeHelper with this control.
            SafeInvokeHelper.Invoke(this, new MethodInvoker(this.RefreshMatchRulesInvoke), null);
        }

        /// <summary>
        /// Updates only the status icons of rows already in the list; rows are neither added nor
        /// removed.
        /// </summary>
        private void RefreshMatchRulesInvoke()
        {
            if (mSelectedBaseScreen != null)
            {
                IMatchResult[] matchResults;
                GetMatchResults(mSelectedBaseScreen.MatchRules, out matchResults);
                // The rule list is locked while rows are matched to results, so other holders of
                // SyncRoot cannot change it meanwhile.
                lock (this.mSelectedBaseScreen.MatchRules.SyncRoot)
                {
                    for (int index = 0; index < this.lvMatchRules.Items.Count; ++index)
                    {
                        if (mAdapter.Connected)
                        {
                            // Rows are paired with results by reference equality between the row
                            // Tag and the result's MatchRule; a row with no result shows as not
                            // matched.
                            IMatchResult itemResult = Array.Find(matchResults, r => r != null && (object)r.MatchRule == this.lvMatchRules.Items[index].Tag);
                            if (itemResult != null && itemResult.IsMatch)
                            {
                                lvMatchRules.Items[index].ImageIndex = 0;

                            }
                            else
                            {
                                lvMatchRules.Items[index].ImageIndex = 1;
                            }
                        }
                        else
                        {
                            // Without a connection nothing can be matched, so every row shows the
                            // Unknown icon.
                            this.lvMatchRules.Items[index].ImageIndex = 2;
                        }
                    }
                }
            }

        }

        private void RebuildMatchRules()
        {
            // The same SafeInvokeHelper route as RefreshMatchRules, for a full rebuild.
            SafeInvokeHelper.Invoke(this, new MethodInvoker(this.RebuildMatchRulesInvoke), null);
        }

        private void RebuildMatchRulesInvoke()
        {
            // Clearing first means a null screen leaves an empty list with an empty caption.
            lvMatchRules.Items.Clear();
            if (mSelectedBaseScreen != null)
            {
                lblWhichScreensRules.Text = string.Format("Match Rules For {0} {1}", Automation.BaseScreen.GetTypeDescription(mSelectedBaseScreen), mSelectedBaseScreen.Name);

                IMatchResult[] matchResults;
                GetMatchResults(mSelectedBaseScreen.MatchRules, out matchResults);
                lock (this.mSelectedBaseScreen.MatchRules.SyncRoot)
                {
                    // List the match rules.
                    foreach (IMatchResult matchResult in matchResults)
                    {
                        // Only RegionMatchRule results become rows; other rule types in the
                        // results are skipped.
                        RegionMatchRule regionRule = matchResult.MatchRule as RegionMatchRule;
                        if (regionRule != null)
                        {
                            AddRule(regionRule, matchResult.IsMatch);
                        }
                    }
                }
            }
            else
            {
                lblWhichScreensRules.Text = string.Empty;
            }
        }

        /// <summary>
        /// Evaluates one rule alone by wrapping it in a one-item list, which sends GetMatchResults
        /// down its single-rule path.
        /// </summary>
        private void GetMatchResult(IMatchRule rule, out IMatchResult result)
        {
            MatchRuleList ruleList = new MatchRuleList(this.mSelectedBaseScreen);
            ruleList.Add(rule);
            IMatchResult[] results = new MatchResult[] { new MatchResult(rule, null, false) };
            this.GetMatchResults(ruleList, out results);
            // The out call replaces the array, so the result is whatever the screen returned for
            // this rule.
            result = results[0];
        }


        private void GetMatchResults(MatchRuleList matchRules, out IMatchResult[] matchResults)
        {
            // Sized to the rule count so the disconnected or partial-screen path below can fill
            // one result per rule.
            matchResults = new MatchResult[matchRules.Count];
            
            // Disconnected adapters and partial screens are not matched against the live screen;
            // each rule gets a placeholder result instead.
            if (!mAdapter.Connected || mSelectedBaseScreen is Automation.PartialScreen)
            {
                for (int index = 0; index < matchResults.Length; ++index)
                {
                    bool isCreated = false;
                    if (mAdapter.Connected)
                    {
                        // The third MatchResult argument is the rule's screen IsCreated when
                        // connected, otherwise false; e.g. when disconnected, every entry gets
                        // false.
                        Automation.BaseScreen screen = matchRules[index].Control as Automation.BaseScreen;
                        if (screen != null)
                        {
                            isCreated = screen.IsCreated;
                        }
                    }
                    matchResults[index] = new MatchResult(matchRules[index], null, isCreated);
                }
                return;
            }
            // The target wraps the session's current screen text with the selected screen
            // attached, so matching runs against what the session shows now.
            TextTarget tmpTextTarget = this.mAdapter.CreateTextTarget(this.mAdapter.Session.Screen, 0, this.mSelectedBaseScreen);
            tmpTextTarget.AttachedControl = this.mSelectedBaseScreen;
            // One rule is evaluated on its own; any other count, zero included, asks the screen
            // for all its results, which replace the preallocated array.
            if (matchRules.Count == 1)
            {
                IMatchResult singleResult;
                this.mSelectedBaseScreen.GetMatchResult(tmpTextTarget, matchRules[0], out singleResult);
                matchResults[0] = singleResult;
            }
            else
            {
                this.mSelectedBaseScreen.GetMatchResults(tmpTextTarget, out matchResults);
            }
        }

        /// <summary>
        /// Adds a rule to the list view and configures the results.
        /// </summary>
        /// <param name="rule"></param>
        private void AddRule(RegionMatchRule rule, bool isMatch)
        {
            // Rules without a site produce no row.
            if (rule.Site != null)
            {
                // Icon choice: disconnected gives 2 (Unknown); connected gives 0 for a match and 1
                // otherwise.
                int imageIndex = 2;
                if (mAdapter.Connected)
                {
                    if (isMatch)
                        imageIndex = 0;
                    else
                        imageIndex = 1;
                }
                // The rule builds its own row; the Tag on that row is what the delete and select
                // handlers cast back to a RegionMatchRule.
                lvMatchRules.Items.Add(rule.CreateListViewItem(imageIndex));
            }
        }
        #endregion
        #region  Match Rule
        #region (event handlers)
	

        #region  -try match capture

        private void mniSaveMatchFullSimple_Click(object sender, EventArgs e)
        {
            // Simple saves with TextMatchMode.Contains and Complex with TextMatchMode.Regex; the
            // rebuild then shows the new rule.
            this.textDesignerControl.OnSaveMatchFull(TextMatchMode.Contains);
            this.RebuildMatchRules();
        }

        private void mniSaveMatchFullComplex_Click(object sender, EventArgs e)
        {
            this.textDesignerControl.OnSaveMatchFull(TextMatchMode.Regex);
            this.RebuildMatchRules();
        }

        private void mniSaveMatchPartialSimple_Click(object sender, EventArgs e)
        {
            this.textDesignerControl.OnSaveMatchPartial(TextMatchMode.Contains);
            this.RebuildMatchRules();
        }

        private void mniSaveMatchPartialComplex_Click(object sender, EventArgs e)
        {
            this.textDesignerControl.OnSaveMatchPartial(TextMatchMode.Regex);
            this.RebuildMatchRules();
        }
        #endregion

        #region  -other

        private void mniSavePartialScreen_Click(object sender, EventArgs e)
        {
            this.textDesignerControl.OnSavePartialScreen();
        }

        private void mniSelectField_Click(object sender, EventArgs e)
        {
            this.textDesignerControl.OnSelectField();
        }

        private void mniSaveFieldFull_Click(object sender, EventArgs e)
        {
            this.textDesignerControl.OnSaveFieldFull();
        }

        private void mniSaveRegionPartial_Click(object sender, EventArgs e)
        {
            this.textDesignerControl.OnSaveRegionPartial();
            // The rule list is rebuilt after saving a partial region, which the full-screen region
            // handler does not do.
            this.RebuildMatchRules();
        }

        private void mniSaveRegionFull_Click(object sender, EventArgs e)
        {
            this.textDesignerControl.OnSaveRegionFull();
        }

        private void mniSaveFieldPartial_Click(object sender, EventArgs e)
        {
            this.textDesignerControl.OnSaveFieldPartial();
        }
        #endregion
        #endregion

        private void mniDeleteMatchRule_Click(object sender, EventArgs e)
        {
            try
            {
                // Stays 0 when nothing is selected, so after the rebuild the first row is
                // reselected.
                int selectionIndex = 0;
                if (lvMatchRules.SelectedItems.Count > 0)
                {
                    selectionIndex = lvMatchRules.SelectedItems[0].Index;
                    RegionMatchRule rule = (RegionMatchRule)lvMatchRules.SelectedItems[0].Tag;
                    string message = string.Format("Are you sure you want to delete the match rule '{0}'?", rule.Site.Name);
                    // Deletion happens only when the user confirms; either way the list is rebuilt
                    // below.
                    if (MessageBox.Show(this, message, "Confirm Delete", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        //remove from control and then destroy
                        lock (rule.Control.MatchRules.SyncRoot)
                        {
                            // Removed from the owning control's list under its lock before the
                            // designer host destroys the component.
                            rule.Control.MatchRules.Remove(rule);
                        }
                        mDesignerHost.DestroyComponent(rule);
                    }
                }

                // rebuild the list so we pick up BaseScreen match rules and lose the destroyed component
                RebuildMatchRules();
                if (lvMatchRules.Items.Count > 0)
                {
                    // Clamps to the last row when the deleted one was last; e.g. deleting row 2 of
                    // 3 leaves 2 rows, so index 2 becomes 1.
                    if (selectionIndex > lvMatchRules.Items.Count - 1)
                    {
                        selectionIndex = lvMatchRules.Items.Count - 1;
                    }
                    RegionMatchRule region = lvMatchRules.Items[selectionIndex].Tag as RegionMatchRule;
                    if (region != null)
                    {
                        // The text designer highlights the new selection's region before the row
                        // is marked selected.
                        this.textDesignerControl.SelectMatchRegion(region);
                        lvMatchRules.Items[selectionIndex].Selected = true;
                    }
                }
                else if (mSelectedBaseScreen != null)
                {
                    // With no rules left, the designer scrolls to the screen itself.
                    this.textDesignerControl.EnsureVisible(mSelectedBaseScreen);
                }

            }
            catch (Exception ex)
            {
                // Any failure while confirming, removing or reselecting is shown in a message box
                // rather than propagated.
                MessageBox.Show(string.Format("An exception occurred while deleting the match rule: {0}", ex.Message), "Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void OnMatchRuleListViewMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Delete is enabled only while designing, and only if a row is selected or the click
            // is on a row.
            mniDeleteMatchRule.Enabled = this.mDesigning && (lvMatchRules.SelectedItems.Count > 0 || GetItemAtPoint(e.Location) != null);
        }

        private void OnMatchRuleListViewSelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvMatchRules.SelectedItems.Count > 0)
            {
                var item = lvMatchRules.SelectedItems[0];
                var rule = item.Tag as RegionMatchRule;
                // The row is re-evaluated against the live screen alone, so its icon reflects the
                // current text rather than the last rebuild.
                if (mAdapter.Connected && rule != null)
                {
                    IMatchResult tmpResult;
                    this.GetMatchResult(rule, out tmpResult);
                    if (tmpResult.IsMatch)
                    {
                        item.ImageIndex = 0;
                    }
                    else
                    {
                        item.ImageIndex = 1;
                    }
                }
                else
                {
                    item.ImageIndex = 2;
                }
                // Called even when the Tag is not a RegionMatchRule, in which case rule is null.
                textDesignerControl.SelectMatchRegion(rule);
            }
        }
        #endregion


        /// <summary>
        /// Finds the match rule list item whose bounds contain the given location.
        /// </summary>
        /// <param name="location"></param>
        /// <returns>The item at the location, or null if there is none.</returns>
        private ListViewItem GetItemAtPoint(Point location)
        {
            // Null is returned when no row contains the point.
            ListViewItem tmp = null;
            foreach (ListViewItem item in this.lvMatchRules.Items)
            {
                // Edges are inclusive: a point on a row's right or bottom border still counts, and
                // the first row found wins.
                if (location.X >= item.Position.X)
                {
                    if (location.X <= item.Position.X + item.Bounds.Size.Width)
                    {
                        if (location.Y >= item.Position.Y)
                        {
                            if (location.Y <= item.Position.Y + item.Bounds.Size.Height)
                            {
                                tmp = item;
                                break;
                            }
                        }
                    }
                }
            }
            return tmp;
        }

    }
}
