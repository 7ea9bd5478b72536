/*
 * Presents six DevExpress control translators as one translator. The constructor builds each child
 * translator with the same broker and invoke management service. Supports and GetTranslator ask
 * the children in one fixed order. An object is accepted if any child claims it, and the first
 * child that claims it handles it.
 */
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.DevExpress
{
    /// <summary>
    /// Provides an implementation of a DevExpress-specific translator.
    /// Note: in some cases having a 'mixin' translator that just extends a base class (like CBaseControlTranslator) will suffice.
    /// But, if you need to really overwrite methods on other translators (like DirectShow for example), then using a translator
    /// of this type should be used.
    /// </summary>
    public class DevExpressTranslator : CVirtualTranslator
    {
        /// <summary>
        /// The child translators are created once per instance and reused for every object. They
        /// are asked in the order these fields are declared, and Supports and GetTranslator both
        /// repeat that order.
        /// </summary>
        protected DockedBarControlTranslator mDockedBarControlTranslator;
        protected LookUpEditTranslator mLookUpEditTranslator;
        protected NavBarControlTranslator mNavBarControlTranslator;
        protected TextEditTranslator mTextEditTranslator;
        protected XtraGridControlTranslator mXtraGridControlTranslator;
        protected XtraTabControlTranslator mXtraTabControlTranslator;

        /// <summary>
        /// Every child receives the same broker and invoke management service that this translator
        /// passes to its base, so all of them work against one broker.
        /// </summary>
        public DevExpressTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) :
            base(virtualBroker, invokeManagementService)
        {
            mDockedBarControlTranslator = new DockedBarControlTranslator(virtualBroker, invokeManagementService);
            mLookUpEditTranslator = new LookUpEditTranslator(virtualBroker, invokeManagementService);
            mNavBarControlTranslator = new NavBarControlTranslator(virtualBroker, invokeManagementService);
            mTextEditTranslator = new TextEditTranslator(virtualBroker, invokeManagementService);
            mXtraGridControlTranslator = new XtraGridControlTranslator(virtualBroker, invokeManagementService);
            mXtraTabControlTranslator = new XtraTabControlTranslator(virtualBroker, invokeManagementService);
        }

        #region CVirtualTranslator Overrides

        /// <summary>
        /// Returns true as soon as any child's Supports accepts o. It returns false only when all
        /// six reject it, so it gives true exactly when GetTranslator would return a non-null
        /// translator.
        /// </summary>
        public override bool Supports(object o)
        {
            if (mDockedBarControlTranslator.Supports(o))
            {
                return true;
            }
            if (mLookUpEditTranslator.Supports(o))
            {
                return true;
            }
            if (mNavBarControlTranslator.Supports(o))
            {
                return true;
            }
            if (mTextEditTranslator.Supports(o))
            {
                return true;
            }
            if (mXtraGridControlTranslator.Supports(o))
            {
                return true;
            }
            if (mXtraTabControlTranslator.Supports(o))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks the same children in the same order as Supports and returns the first one that
        /// accepts o. If two children ever claimed the same object, the earlier one here would win.
        /// Returns null when no child supports o, so callers should check Supports first or handle
        /// null.
        /// </summary>
        public override CVirtualControlTranslator GetTranslator(object o)
        {
            if (mDockedBarControlTranslator.Supports(o))
            {
                return mDockedBarControlTranslator;
            }
            if (mLookUpEditTranslator.Supports(o))
            {
                return mLookUpEditTranslator;
            }
            if (mNavBarControlTranslator.Supports(o))
            {
                return mNavBarControlTranslator;
            }
            if (mTextEditTranslator.Supports(o))
            {
                return mTextEditTranslator;
            }
            if (mXtraGridControlTranslator.Supports(o))
            {
                return mXtraGridControlTranslator;
            }
            if (mXtraTabControlTranslator.Supports(o))
            {
                return mXtraTabControlTranslator;
            }
            return null;
        }

        #endregion
    }
}
