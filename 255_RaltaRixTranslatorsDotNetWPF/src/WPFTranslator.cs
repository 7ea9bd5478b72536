/*
 * Acts as the single WPF entry point for the broker: it owns one translator per supported control
 * type and answers, for any object, whether it is handled and which translator should handle it.
 * All sub-translators are built in the constructor with the same broker and invoke service, so
 * they share that state. Supports applies a few type rules of its own and then asks each
 * sub-translator. GetTranslator asks them in a fixed order and returns the first that accepts the
 * object, so more specific controls must be tested before the types they derive from.
 */
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFTranslator : CVirtualTranslator
    {
        #region Variables
        /// <summary>
        /// Each field holds one translator created in the constructor and reused for every object
        /// of its type. They are protected, so a subclass can consult or reassign them before
        /// Supports and GetTranslator run.
        /// </summary>
        protected WPFFrameworkElementTranslator mWPFFrameworkElementTranslator;
        protected WPFCheckBoxTranslator mWPFCheckBoxTranslator;
        protected WPFButtonTranslator mWPFButtonTranslator;
        protected WPFComboBoxTranslator mWPFComboBoxTranslator;
        protected WPFLabelTranslator mWPFLabelTranslator;
        protected WPFPasswordBoxTranslator mWPFPasswordBoxTranslator;
        protected WPFTabControlTranslator mWPFTabControlTranslator;
        protected WPFTextBoxTranslator mWPFTextBoxTranslator;
        protected WPFListBoxTranslator mWPFListBoxTranslator;
        protected WPFListViewTranslator mWPFListViewTranslator;
        protected WPFMenuTranslator mWPFMenuTranslator;
        protected WPFMenuItemTranslator mWPFMenuItemTranslator;
        protected WPFTreeViewTranslator mWPFTreeViewTranslator;
        protected WPFRadioButtonTranslator mWPFRadioButtonTranslator;
        protected WPFTextBlockTranslator mWPFTextBlockTranslator;
        protected WPFToolBarTranslator mWPFToolBarTranslator;
        protected WPFExpanderTranslator mWPFExpanderTranslator;
        protected WPFToggleButtonTranslator mWPFToggleButtonTranslator;
        protected WPFUserControlTranslator mWPFUserControlTranslator;
        protected WPFTabItemTranslator mWPFTabItemTranslator;
        protected WPFItemsControlTranslator mWPFItemsControlTranslator;
        protected WPFRichTextBoxTranslator mWPFRichTextBoxTranslator;
        /// <summary>
        /// Used only as a catch-all, consulted after every specific translator has declined.
        /// </summary>
        protected Translators.WPFControlTranslator mWPFControlTranslator;
        protected WPFDataGridTranslator mWPFDataGridTranslator;
        protected WPFDatePickerTranslator mWPFDatePickerTranslator;
        #endregion

        #region Constructors
        public WPFTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) :
            base(virtualBroker, invokeManagementService)
        {
            // Every field used by Supports and GetTranslator must be assigned here, because those
            // methods call Supports on each one without null checks. Creation order has no effect,
            // since no translator here references another.
            mWPFCheckBoxTranslator = new WPFCheckBoxTranslator(virtualBroker, invokeManagementService);
            mWPFButtonTranslator = new WPFButtonTranslator(virtualBroker, invokeManagementService);
            mWPFComboBoxTranslator = new WPFComboBoxTranslator(virtualBroker, invokeManagementService);
            mWPFLabelTranslator = new WPFLabelTranslator(virtualBroker, invokeManagementService);
            mWPFPasswordBoxTranslator = new WPFPasswordBoxTranslator(virtualBroker, invokeManagementService);
            mWPFTabControlTranslator = new WPFTabControlTranslator(virtualBroker, invokeManagementService);
            mWPFTextBoxTranslator = new WPFTextBoxTranslator(virtualBroker, invokeManagementService);
            mWPFListBoxTranslator = new WPFListBoxTranslator(virtualBroker, invokeManagementService);
            mWPFListViewTranslator = new WPFListViewTranslator(virtualBroker, invokeManagementService);
            mWPFMenuTranslator = new WPFMenuTranslator(virtualBroker, invokeManagementService);
            mWPFMenuItemTranslator = new WPFMenuItemTranslator(virtualBroker, invokeManagementService);
            mWPFTreeViewTranslator = new WPFTreeViewTranslator(virtualBroker, invokeManagementService);
            mWPFRadioButtonTranslator = new WPFRadioButtonTranslator(virtualBroker, invokeManagementService);
            mWPFTextBlockTranslator = new WPFTextBlockTranslator(virtualBroker, invokeManagementService);
            mWPFToolBarTranslator = new WPFToolBarTranslator(virtualBroker, invokeManagementService);
            mWPFExpanderTranslator = new WPFExpanderTranslator(virtualBroker, invokeManagementService);
            mWPFToggleButtonTranslator = new WPFToggleButtonTranslator(virtualBroker, invokeManagementService);
            mWPFUserControlTranslator = new WPFUserControlTranslator(virtualBroker, invokeManagementService);
            mWPFTabItemTranslator = new WPFTabItemTranslator(virtualBroker, invokeManagementService);
            mWPFFrameworkElementTranslator = new WPFFrameworkElementTranslator(virtualBroker, invokeManagementService);
            mWPFItemsControlTranslator = new WPFItemsControlTranslator(virtualBroker, invokeManagementService);
            mWPFRichTextBoxTranslator = new WPFRichTextBoxTranslator(virtualBroker, invokeManagementService);
            mWPFControlTranslator = new Translators.WPFControlTranslator(virtualBroker, invokeManagementService);
            mWPFDataGridTranslator = new WPFDataGridTranslator(virtualBroker, invokeManagementService);
            mWPFDatePickerTranslator = new WPFDatePickerTranslator(virtualBroker, invokeManagementService);
        }
        #endregion

        #region Methods
        public override bool Supports(object o)
        {
            // Panels are rejected first, so no later test, including the catch-all control
            // translator, can accept one.
            if (o is System.Windows.Controls.Panel)
                return false;
            // A WindowsFormsHost is accepted directly, without consulting any sub-translator.
            if (o is System.Windows.Forms.Integration.WindowsFormsHost) //need to support this to support deep tree structures
                return true;
            // The || chain stops at the first translator that accepts o; order here affects only
            // cost, since any acceptance gives true.
            if (mWPFTextBlockTranslator.Supports(o) || mWPFButtonTranslator.Supports(o) ||
                mWPFComboBoxTranslator.Supports(o) || mWPFLabelTranslator.Supports(o) ||
                mWPFPasswordBoxTranslator.Supports(o) || mWPFTabControlTranslator.Supports(o) || mWPFTabItemTranslator.Supports(o) ||
                mWPFTextBoxTranslator.Supports(o) || mWPFListViewTranslator.Supports(o) ||
                mWPFListBoxTranslator.Supports(o) || mWPFMenuItemTranslator.Supports(o) ||
                mWPFMenuTranslator.Supports(o) || mWPFTreeViewTranslator.Supports(o) || mWPFRadioButtonTranslator.Supports(o) ||
                mWPFDataGridTranslator.Supports(o) || mWPFDatePickerTranslator.Supports(o) ||
                mWPFExpanderTranslator.Supports(o) || mWPFUserControlTranslator.Supports(o) || mWPFCheckBoxTranslator.Supports(o) ||
                mWPFToolBarTranslator.Supports(o) || mWPFToggleButtonTranslator.Supports(o) ||
                mWPFItemsControlTranslator.Supports(o) || mWPFRichTextBoxTranslator.Supports(o)
               )
                return true;
            // The generic control translator is the last resort, after every specific type has
            // been tried.
            if (mWPFControlTranslator.Supports(o))
                return true;
            return false;
        }

        /// <summary>
        /// The order of tests is the dispatch priority, so an object accepted by several
        /// translators goes to the one listed first. The Panel and WindowsFormsHost rules from
        /// Supports are not repeated here, so the result for those depends only on the
        /// sub-translators.
        /// </summary>
        public override CVirtualControlTranslator GetTranslator(object o)
        {
            if (mWPFTextBlockTranslator.Supports(o))
                return mWPFTextBlockTranslator;
            if (mWPFButtonTranslator.Supports(o))
                return mWPFButtonTranslator;
            if (mWPFComboBoxTranslator.Supports(o))
                return mWPFComboBoxTranslator;
            if (mWPFLabelTranslator.Supports(o))
                return mWPFLabelTranslator;
            if (mWPFPasswordBoxTranslator.Supports(o))
                return mWPFPasswordBoxTranslator;
            if (mWPFTabControlTranslator.Supports(o))
                return mWPFTabControlTranslator;
            if (mWPFTabItemTranslator.Supports(o))
                return mWPFTabItemTranslator;
            if (mWPFTextBoxTranslator.Supports(o))
                return mWPFTextBoxTranslator;
            // ListView derives from ListBox in WPF, so testing ListView first keeps a ListView
            // from being given the list-box translator.
            if (mWPFListViewTranslator.Supports(o))
                return mWPFListViewTranslator;
            if (mWPFListBoxTranslator.Supports(o))
                return mWPFListBoxTranslator;
            if (mWPFMenuItemTranslator.Supports(o))
                return mWPFMenuItemTranslator;
            if (mWPFMenuTranslator.Supports(o))
                return mWPFMenuTranslator;
            if (mWPFTreeViewTranslator.Supports(o))
                return mWPFTreeViewTranslator;
            if (mWPFRadioButtonTranslator.Supports(o))
                return mWPFRadioButtonTranslator;
            if (mWPFDataGridTranslator.Supports(o))
                return mWPFDataGridTranslator;
            if (mWPFDatePickerTranslator.Supports(o))
                return mWPFDatePickerTranslator;
            if (mWPFExpanderTranslator.Supports(o))
                return mWPFExpanderTranslator;
            if (mWPFUserControlTranslator.Supports(o))
                return mWPFUserControlTranslator;
            // CheckBox derives from ToggleButton, so it is tested ahead of the toggle-button
            // translator.
            if (mWPFCheckBoxTranslator.Supports(o))
                return mWPFCheckBoxTranslator;
            if (mWPFToolBarTranslator.Supports(o))
                return mWPFToolBarTranslator;
            if (mWPFToggleButtonTranslator.Supports(o))
                return mWPFToggleButtonTranslator;
            // ListBox, ComboBox, TabControl, TreeView, DataGrid, ToolBar and the menu types are
            // all ItemsControl types, so the generic items-control translator is tried only after
            // their specific translators.
            if (mWPFItemsControlTranslator.Supports(o))
                return mWPFItemsControlTranslator;
            if (mWPFRichTextBoxTranslator.Supports(o))
                return mWPFRichTextBoxTranslator;
            if (mWPFControlTranslator.Supports(o))
                return mWPFControlTranslator;
            // Null means no translator accepts o; no exception is thrown here.
            return null;
        }
        #endregion
    }
}
