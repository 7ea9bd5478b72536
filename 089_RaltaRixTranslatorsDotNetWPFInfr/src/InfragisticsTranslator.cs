/*
 * Routes Infragistics WPF controls to a translator built for each control kind. The constructor
 * creates one sub-translator per supported control, and all of them share the broker and
 * invoke-management service passed in. Supports asks each sub-translator in turn and answers true
 * at the first one that accepts the object. GetTranslator runs the same kind of probe and returns
 * that sub-translator instance itself, or null when none matches.
 */
using Torrovio.Remoting;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Interop;
using global::Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    public class InfragisticsTranslator : RaltaRix.Translators.DotNet.Virtual.CVirtualTranslator
    {
        #region Constructor
        /// <summary>
        /// Every sub-translator is created here, once, so GetTranslator never builds a new object.
        /// Repeated lookups for the same kind of control return the same shared instance.
        /// </summary>
        public InfragisticsTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
            mXamComboEditorTranslator = new XamComboEditorTranslator(virtualBroker, invokeManagementService);
            mXamDataGridTranslator = new XamDataGridTranslator(virtualBroker, invokeManagementService);
            mXamDataPresenterTranslator = new XamDataPresenterTranslator(virtualBroker, invokeManagementService);
            mXamDataTreeTranslator = new XamDataTreeTranslator(virtualBroker, invokeManagementService);
            mXamDateTimeEditorTranslator = new XamDateTimeEditorTranslator(virtualBroker, invokeManagementService);
            mXamMenuTranslator = new XamMenuTranslator(virtualBroker, invokeManagementService);
            mXamRibbonTranslator = new XamRibbonTranslator(virtualBroker, invokeManagementService);
            mXamRichTextEditorTranslator = new XamRichTextEditorTranslator(virtualBroker, invokeManagementService);
            mXamTabControlTranslator = new XamTabControlTranslator(virtualBroker, invokeManagementService);
        }
        #endregion


        /// <summary>
        /// This method returns true if the argument can be translated with another translator
        /// </summary>
        /// <param name="o">.NET target object</param>
        /// <returns></returns>
        public override bool Supports(object o)
        {
            // Stops at the first sub-translator that accepts o. A null o falls through to false as
            // long as each sub-translator rejects null, as XamComboEditorTranslator does.
            if (mXamComboEditorTranslator.Supports(o))
            {
                return true;
            }

            if (mXamDataGridTranslator.Supports(o))
            {
                return true;
            }

            if (mXamDataTreeTranslator.Supports(o))
            {
                return true;
            }

            if (mXamDataPresenterTranslator.Supports(o))
            {
                return true;
            }

            if (mXamDateTimeEditorTranslator.Supports(o))
            {
                return true;
            }

            if (mXamMenuTranslator.Supports(o))
            {
                return true;
            }

            if (mXamRibbonTranslator.Supports(o))
            {
                return true;
            }
            if (mXamRichTextEditorTranslator.Supports(o))
            {
                return true;
            }
            if (mXamTabControlTranslator.Supports(o))
            {
                return true;
            }
            // False means none of the listed Infragistics control kinds matched, and GetTranslator
            // returns null for the same object.
            return false;
        }

        /// <summary>
        /// This method returns an instance of translator of the associated argument
        /// </summary>
        /// <param name="o">.NET target object</param>
        /// <returns></returns>
        public override CVirtualControlTranslator GetTranslator(object o)
        {
            // If more than one sub-translator accepts o, the probe order here decides which
            // instance is returned. In this method the data presenter is tried before the data
            // tree.
            if (mXamComboEditorTranslator.Supports(o))
            {
                return mXamComboEditorTranslator;
            }

            if (mXamDataGridTranslator.Supports(o))
            {
                return mXamDataGridTranslator;
            }

            if (mXamDataPresenterTranslator.Supports(o))
            {
                return mXamDataPresenterTranslator;
            }

            if (mXamDataTreeTranslator.Supports(o))
            {
                return mXamDataTreeTranslator;
            }

            if (mXamDateTimeEditorTranslator.Supports(o))
            {
                return mXamDateTimeEditorTranslator;
            }

            if (mXamMenuTranslator.Supports(o))
            {
                return mXamMenuTranslator;
            }

            if (mXamRibbonTranslator.Supports(o))
            {
                return mXamRibbonTranslator;
            }

            if (mXamRichTextEditorTranslator.Supports(o))
            {
                return mXamRichTextEditorTranslator;
            }

            if (mXamTabControlTranslator.Supports(o))
            {
                return mXamTabControlTranslator;
            }

            // Null signals that no sub-translator matched, so callers must check for it before
            // using the result.
            return null;
        }

        /// <summary>
        /// One instance per control kind, assigned once in the constructor. They are protected and
        /// not readonly, so a derived router can reach or reassign them.
        /// </summary>
        protected XamComboEditorTranslator mXamComboEditorTranslator;
        protected XamDataGridTranslator mXamDataGridTranslator;
        protected XamDataPresenterTranslator mXamDataPresenterTranslator;
        protected XamDataTreeTranslator mXamDataTreeTranslator;
        protected XamDateTimeEditorTranslator mXamDateTimeEditorTranslator;
        protected XamMenuTranslator mXamMenuTranslator;
        protected XamRibbonTranslator mXamRibbonTranslator;
        protected XamRichTextEditorTranslator mXamRichTextEditorTranslator;
        protected XamTabControlTranslator mXamTabControlTranslator;
    }

}
