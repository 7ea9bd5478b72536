/*
 * Acts as one entry point for the DevComponents controls. It builds one child translator per
 * supported control type and routes each object to the first child whose Supports accepts it.
 * Supports and GetTranslator check the children in the same fixed order. So whenever Supports
 * returns true, GetTranslator returns a non-null translator, and an object accepted by two
 * children always goes to the earlier one.
 */
using RaltaRix;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.DevComponents
{
    public class DevComponentsTranslator : CVirtualTranslator
    {
        #region Translator

        public DevComponentsTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
            // All children share the same broker and invoke service. Each is created once here and
            // reused for every object this translator is asked about.
            mBarTranslator = new BarTranslator(virtualBroker, invokeManagementService);
            mButtonXTranslator = new ButtonXTranslator(virtualBroker, invokeManagementService);
            mCheckboxXTranslator = new CheckboxXTranslator(virtualBroker, invokeManagementService);
            mComboBoxExTranslator = new ComboBoxExTranslator(virtualBroker, invokeManagementService);
            mDataGridViewXTranslator = new DataGridViewXTranslator(virtualBroker, invokeManagementService);
            mRibbonBarTranslator = new RibbonBarTranslator(virtualBroker, invokeManagementService);
            mTabStripTranslator = new TabStripTranslator(virtualBroker, invokeManagementService);
            mTextBoxXTranslator = new TextBoxXTranslator(virtualBroker, invokeManagementService);
        }

        public override bool Supports(object o)
        {
            // The order of these checks must match GetTranslator. Reordering one without the other
            // would let Supports accept an object that GetTranslator then hands to a different
            // child.
            if (mBarTranslator.Supports(o))
                return true;

            if (mButtonXTranslator.Supports(o))
                return true;

            if (mCheckboxXTranslator.Supports(o))
                return true;

            if (mComboBoxExTranslator.Supports(o))
                return true;

            if (mDataGridViewXTranslator.Supports(o))
                return true;

            if (mRibbonBarTranslator.Supports(o))
                return true;

            if (mTabStripTranslator.Supports(o))
                return true;

            if (mTextBoxXTranslator.Supports(o))
                return true;

            return false;
        }

        public override CVirtualControlTranslator GetTranslator(object o)
        {
            if (mBarTranslator.Supports(o))
                return mBarTranslator;

            if (mButtonXTranslator.Supports(o))
                return mButtonXTranslator;

            if (mCheckboxXTranslator.Supports(o))
                return mCheckboxXTranslator;

            if (mComboBoxExTranslator.Supports(o))
                return mComboBoxExTranslator;

            if (mDataGridViewXTranslator.Supports(o))
                return mDataGridViewXTranslator;

            if (mRibbonBarTranslator.Supports(o))
                return mRibbonBarTranslator;

            if (mTabStripTranslator.Supports(o))
                return mTabStripTranslator;

            if (mTextBoxXTranslator.Supports(o))
                return mTextBoxXTranslator;

            // Reached only when every child rejects the object, so callers must handle a null
            // translator.
            return null;
        }

        #endregion Translator

        #region Member Declarations

        /// <summary>
        /// These are readonly, so the set of children and their checking order are fixed once the
        /// constructor finishes.
        /// </summary>
        readonly BarTranslator mBarTranslator;
        readonly ButtonXTranslator mButtonXTranslator;
        readonly CheckboxXTranslator mCheckboxXTranslator;
        readonly ComboBoxExTranslator mComboBoxExTranslator;
        readonly DataGridViewXTranslator mDataGridViewXTranslator;
        readonly RibbonBarTranslator mRibbonBarTranslator;
        readonly TabStripTranslator mTabStripTranslator;
        readonly TextBoxXTranslator mTextBoxXTranslator;
        #endregion
    }
}
