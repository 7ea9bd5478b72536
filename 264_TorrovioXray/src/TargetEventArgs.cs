using System;

namespace Torrovio.Xray
{
    public delegate void GeneralTargetEventHandler(object sender, GeneralTargetEventArgs args);
    public delegate void GeneralVirtualTargetEventHandler(object sender, GeneralVirtualTargetEventArgs args);

    /// <summary>
    /// Carries a target and its parent, fixed at construction; either may be null. Members are
    /// virtual so a subclass can supply them differently.
    /// </summary>
    public class GeneralVirtualTargetEventArgs : EventArgs
    {
        #region Private Members

        readonly object mTarget;
        readonly object mParent;

        #endregion

        #region Properties

        public virtual object Target
        {
            get { return mTarget; }
        }

        public virtual object Parent
        {
            get { return mParent; }
        }

        #endregion

        #region ctor

        public GeneralVirtualTargetEventArgs(object target, object parent)
        {
            this.mTarget = target;
            this.mParent = parent;
        }
        #endregion
    }

    /// <summary>
    /// Carries only a target, fixed at construction. Unlike the virtual form, Target cannot be
    /// overridden.
    /// </summary>
    public class GeneralTargetEventArgs : EventArgs
    {
        #region Private Members

        object mTarget;

        #endregion

        #region ctor

        public GeneralTargetEventArgs(object target)
        {
            this.mTarget = target;
        }
        #endregion

        #region Properties

        public object Target
        {
            get { return mTarget; }
        }


        #endregion

    }
}
