/*
 * Acts as a composite translator for a set of WPF controls: it holds one sub-translator per
 * control kind and forwards each question about a control to them. The constructor builds all nine
 * sub-translators with the same broker and invoke service, and every control of a kind then shares
 * that one instance. Supports and GetTranslator ask the sub-translators in a fixed order and stop
 * at the first that accepts the object. Callers are expected to call Supports first and then
 * GetTranslator to get the translator that does the actual work.
 */
using System;

using Torrovio.Interop;

using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;

using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    /// <summary>
    /// Description: A Translator that supports Infragistics controls for WPF.
    /// </summary>
    public class InfragisticsTranslator : CVirtualTranslator
    {
        /// <summary>
        /// Each field is created once in the constructor and never replaced, so a sub-translator's
        /// state is shared by every control of its kind.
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

        /// <summary>
        /// The broker and invoke service go to the base class and to each sub-translator unchanged,
        /// so every sub-translator resolves object ids against the same broker.
        /// </summary>
        public InfragisticsTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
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

        /// <summary>
        /// True as soon as any sub-translator accepts the object; later ones are not asked. This is
        /// the same set of nine checks GetTranslator uses, so a true result here means
        /// GetTranslator returns non-null for the same object.
        /// </summary>
        public override bool Supports(Object o)
        {
            if (mXamComboEditorTranslator.Supports(o))
                return true;
            if (mXamDataGridTranslator.Supports(o))
                return true;
            if (mXamDataTreeTranslator.Supports(o))
                return true;
            if (mXamDataPresenterTranslator.Supports(o))
                return true;
            if (mXamDateTimeEditorTranslator.Supports(o))
                return true;
            if (mXamMenuTranslator.Supports(o))
                return true;
            if (mXamRibbonTranslator.Supports(o))
                return true;
            if (mXamRichTextEditorTranslator.Supports(o))
                return true;
            if (mXamTabControlTranslator.Supports(o))
                return true;

            return false;
        }

        /// <summary>
        /// Returns the first sub-translator in this order whose Supports accepts the object. If two
        /// sub-translators could accept the same object, the one listed earlier here wins.
        /// </summary>
        public override CVirtualControlTranslator GetTranslator(Object o)
        {
            if (mXamComboEditorTranslator.Supports(o))
                return mXamComboEditorTranslator;
            if (mXamDataGridTranslator.Supports(o))
                return mXamDataGridTranslator;
            if (mXamDataPresenterTranslator.Supports(o))
                return mXamDataPresenterTranslator;
            if (mXamDataTreeTranslator.Supports(o))
                return mXamDataTreeTranslator;
            if (mXamDateTimeEditorTranslator.Supports(o))
                return mXamDateTimeEditorTranslator;
            if (mXamMenuTranslator.Supports(o))
                return mXamMenuTranslator;
            if (mXamRibbonTranslator.Supports(o))
                return mXamRibbonTranslator;
            if (mXamRichTextEditorTranslator.Supports(o))
                return mXamRichTextEditorTranslator;
            if (mXamTabControlTranslator.Supports(o))
                return mXamTabControlTranslator;

            // Null when no sub-translator accepts the object; callers must handle this case.
            return null;
        }
    }
}
