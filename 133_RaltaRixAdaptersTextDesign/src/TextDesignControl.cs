using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using RaltaRix.Adapters.Text.Automation;
using RaltaRix.Adapters.Text.Matching;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Text.Design
{
    /// <summary>
    /// The terminal screen of the SESSION tab (<see cref="TextDesignerTab"/>): shows the session's screen one row a
    /// line, and turns the text selected on it into screens, partial screens, regions, fields and match rules of the
    /// text adapter. "Full" puts the new item on the full <see cref="Automation.Screen"/> the session shows (one is
    /// created under the adapter when none is matched), "Partial" on a <see cref="PartialScreen"/> the user picks.
    /// Positions are 1-based screen positions, relative to the offset of the screen an item is put on.
    /// It stands in the adapter's services, where the interrogation service finds it for the autopilot.
    /// </summary>
    [ToolboxItem(false)]
    public class TextDesignControl : RichTextBox
    {
        private ITextAdapter mAdapter;
        private TextDesignerTab mTab;
        private IDesignerHost mDesignerHost;
        private ISelectionService mSelectionService;
        private IServiceContainer mServiceContainer;
        private NativeSession mSession;
        private Automation.Screen mUnmatchedScreen;

        public TextDesignControl()
        {
            ReadOnly = true;
        }

        public void Initialize(ITextAdapter adapter, TextDesignerTab tab)
        {
            mAdapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
            mTab = tab;
            mDesignerHost = (IDesignerHost)adapter.Site.GetService(typeof(IDesignerHost));
            mSelectionService = (ISelectionService)adapter.Site.GetService(typeof(ISelectionService));
            mServiceContainer = adapter.Site.GetService(typeof(IServiceContainer)) as IServiceContainer;
            if (mServiceContainer != null)
            {
                mServiceContainer.RemoveService(typeof(TextDesignControl));
                mServiceContainer.AddService(typeof(TextDesignControl), this);
            }

            mAdapter.Started += OnAdapterStarted;
            mAdapter.Stopped += OnAdapterStopped;
            HookSession();
            mTab?.EnableMenu(false);
        }

        #region screen text

        private int Columns => Math.Max(1, mAdapter.ScreenDefinition?.Columns ?? 80);

        private string ScreenText => mAdapter?.Session?.Screen?.Text ?? string.Empty;

        private void HookSession()
        {
            if (mSession != null)
            {
                mSession.ScreenTextChanged -= OnScreenTextChanged;
            }

            mSession = mAdapter.Connected ? mAdapter.Session : null;
            if (mSession != null)
            {
                mSession.ScreenTextChanged += OnScreenTextChanged;
            }

            RefreshScreen();
        }

        private void OnAdapterStarted(object sender, EventArgs e) => HookSession();

        private void OnAdapterStopped(object sender, EventArgs e) => HookSession();

        private void OnScreenTextChanged(object sender, EventArgs e) => RefreshScreen();

        private void RefreshScreen()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(RefreshScreen));
                return;
            }

            string text = ScreenText;
            int columns = Columns;
            var rows = new string[(text.Length + columns - 1) / columns];
            for (int row = 0; row < rows.Length; row++)
            {
                rows[row] = text.Substring(row * columns, Math.Min(columns, text.Length - row * columns));
            }

            Text = string.Join("\n", rows);
        }

        /// <summary>The 1-based screen position of a character index of the box (one row a line).</summary>
        private int ToScreenPosition(int charIndex)
        {
            int row = GetLineFromCharIndex(charIndex);
            return row * Columns + (charIndex - GetFirstCharIndexFromLine(row)) + 1;
        }

        /// <summary>The character index of the box of a 1-based screen position.</summary>
        private int ToCharIndex(int position)
        {
            int row = (position - 1) / Columns;
            int lineStart = GetFirstCharIndexFromLine(row);
            return lineStart < 0 ? TextLength : lineStart + (position - 1) % Columns;
        }

        private bool TryGetSelection(out int position, out int length)
        {
            position = ToScreenPosition(SelectionStart);
            length = SelectionLength == 0 ? 0 : ToScreenPosition(SelectionStart + SelectionLength) - position;
            if (length > 0 && position + length - 1 <= ScreenText.Length)
            {
                return true;
            }

            MessageBox.Show(this, "Select the text of the screen first.", "Text Designer", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        protected override void OnSelectionChanged(EventArgs e)
        {
            base.OnSelectionChanged(e);
            mTab?.EnableMenu(SelectionLength > 0);
        }

        #endregion

        #region screens

        /// <summary>
        /// The full screen the session shows: the matched one, else the one made for it under the adapter (made once,
        /// while it stands under the adapter).
        /// </summary>
        private BaseScreen GetFullScreen()
        {
            foreach (IControl control in mAdapter.Controls)
            {
                if (control is Automation.Screen screen && screen.IsCreated)
                {
                    return screen;
                }
            }

            if (mUnmatchedScreen == null || !mAdapter.Controls.Contains(mUnmatchedScreen))
            {
                mUnmatchedScreen = (Automation.Screen)mDesignerHost.CreateComponent(typeof(Automation.Screen));
                mAdapter.Controls.Add(mUnmatchedScreen);
            }

            return mUnmatchedScreen;
        }

        private BaseScreen GetPartialScreen(int position, int length)
        {
            var screen = SelectParent.SelectControl(mAdapter, true, position - 1, length) as BaseScreen;
            if (screen == null)
            {
                MessageBox.Show(this, "There is no partial screen matched on this screen.", "Text Designer", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return screen;
        }

        private BaseScreen GetScreen(bool partial, int position, int length)
        {
            return partial ? GetPartialScreen(position, length) : GetFullScreen();
        }

        private RegionMatchRule AddMatchRule(BaseScreen screen, int position, int length, TextMatchMode mode)
        {
            var rule = (RegionMatchRule)mDesignerHost.CreateComponent(typeof(RegionMatchRule));
            rule.Position = position - screen.CurrentOffset;
            rule.Length = length;
            rule.Text.Text = ScreenText.Substring(position - 1, length);
            rule.Text.Mode = mode;
            lock (screen.MatchRules.SyncRoot)
            {
                screen.MatchRules.Add(rule);
            }

            return rule;
        }

        private T AddRegion<T>(BaseScreen screen, int position, int length, string name = null) where T : Automation.Region
        {
            var region = (T)(string.IsNullOrEmpty(name)
                ? mDesignerHost.CreateComponent(typeof(T))
                : mDesignerHost.CreateComponent(typeof(T), name));
            region.Position = position - screen.CurrentOffset;
            region.Length = length;
            screen.Controls.Add(region);
            mSelectionService?.SetSelectedComponents(new object[] { region });
            return region;
        }

        private void SaveMatch(bool partial, TextMatchMode mode)
        {
            if (!TryGetSelection(out int position, out int length))
            {
                return;
            }

            var screen = GetScreen(partial, position, length);
            if (screen != null)
            {
                AddMatchRule(screen, position, length, mode);
                mSelectionService?.SetSelectedComponents(new object[] { screen });
            }
        }

        private void SaveRegion<T>(bool partial) where T : Automation.Region
        {
            if (!TryGetSelection(out int position, out int length))
            {
                return;
            }

            var screen = GetScreen(partial, position, length);
            if (screen != null)
            {
                AddRegion<T>(screen, position, length);
            }
        }

        #endregion

        #region menu commands of the tab

        public void OnSaveMatchFull(TextMatchMode mode) => SaveMatch(false, mode);

        public void OnSaveMatchPartial(TextMatchMode mode) => SaveMatch(true, mode);

        public void OnSaveRegionFull() => SaveRegion<Automation.Region>(false);

        public void OnSaveRegionPartial() => SaveRegion<Automation.Region>(true);

        public void OnSaveFieldFull() => SaveRegion<Field>(false);

        public void OnSaveFieldPartial() => SaveRegion<Field>(true);

        /// <summary>
        /// Saves a partial screen, under the adapter or a screen the user picks, matched by the selected text.
        /// </summary>
        public void OnSavePartialScreen()
        {
            if (!TryGetSelection(out int position, out int length))
            {
                return;
            }

            var parent = SelectParent.SelectControl(mAdapter, false, position - 1, length) as IControl;
            if (parent == null)
            {
                return;
            }

            var partialScreen = (PartialScreen)mDesignerHost.CreateComponent(typeof(PartialScreen));
            parent.Controls.Add(partialScreen);
            AddMatchRule(partialScreen, position, length, TextMatchMode.Contains);
            mSelectionService?.SetSelectedComponents(new object[] { partialScreen });
        }

        /// <summary>
        /// Selects the text of the session's field under the caret.
        /// </summary>
        public void OnSelectField()
        {
            var fields = mAdapter.Session?.Screen?.Fields;
            if (fields == null)
            {
                return;
            }

            int position = ToScreenPosition(SelectionStart);
            foreach (NativeField field in fields)
            {
                if (position >= field.Position && position < field.Position + field.Length)
                {
                    int start = ToCharIndex(field.Position);
                    Select(start, ToCharIndex(field.Position + field.Length) - start);
                    return;
                }
            }
        }

        /// <summary>
        /// Selects the text a region match rule compares, on the screen of its control.
        /// </summary>
        public void SelectMatchRegion(RegionMatchRule rule)
        {
            if (rule == null)
            {
                return;
            }

            int offset = (rule.Control as BaseScreen)?.CurrentOffset ?? 0;
            int start = ToCharIndex(rule.Position + offset);
            Select(start, ToCharIndex(rule.Position + offset + rule.Length) - start);
            ScrollToCaret();
        }

        /// <summary>
        /// Scrolls to where the screen stands on the session's screen.
        /// </summary>
        public void EnsureVisible(BaseScreen screen)
        {
            if (screen == null)
            {
                return;
            }

            Select(ToCharIndex(screen.CurrentOffset + 1), 0);
            ScrollToCaret();
        }

        #endregion

        #region autopilot

        /// <summary>
        /// The full screen of the adapter with the given name; one is created under the adapter when none has it.
        /// </summary>
        public bool TryGetOrCreateAutopilotScreen(string name, out BaseScreen screen, out bool newly)
        {
            screen = null;
            newly = false;
            if (mAdapter == null || mDesignerHost == null || string.IsNullOrEmpty(name))
            {
                return false;
            }

            foreach (IControl control in mAdapter.Controls)
            {
                if (control is Automation.Screen existing && existing.Site != null && existing.Site.Name == name)
                {
                    screen = existing;
                    return true;
                }
            }

            screen = (Automation.Screen)mDesignerHost.CreateComponent(typeof(Automation.Screen), name);
            mAdapter.Controls.Add(screen);
            newly = true;
            return true;
        }

        /// <summary>
        /// The field at the given place of the full screen the session shows; one is created there when none stands
        /// at it, named as the arguments ask.
        /// </summary>
        public bool TryGetOrCreateAutopilotField(int position, int length, CreateControlArgs args, out Field field, out bool newly)
        {
            field = null;
            newly = false;
            if (mAdapter == null || mDesignerHost == null || position <= 0 || length <= 0)
            {
                return false;
            }

            var screen = GetFullScreen();
            foreach (IControl control in screen.Controls)
            {
                if (control is Field existing && existing.Position == position - screen.CurrentOffset && existing.Length == length)
                {
                    field = existing;
                    return true;
                }
            }

            field = AddRegion<Field>(screen, position, length, args?.ControlName);
            newly = true;
            return true;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && mAdapter != null)
            {
                mAdapter.Started -= OnAdapterStarted;
                mAdapter.Stopped -= OnAdapterStopped;
                if (mSession != null)
                {
                    mSession.ScreenTextChanged -= OnScreenTextChanged;
                }

                if (mServiceContainer?.GetService(typeof(TextDesignControl)) == this)
                {
                    mServiceContainer.RemoveService(typeof(TextDesignControl));
                }

                mAdapter = null;
            }

            base.Dispose(disposing);
        }
    }
}
