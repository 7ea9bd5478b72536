/*
 * Wraps one Siebel navigation item. On attach it subscribes to the nav element's Navigating
 * notification. When the reported data matches MatchData, it raises its own cancelable Navigating
 * event and passes any cancel back to the element; otherwise it raises Navigated asynchronously.
 * Navigate sends Data to the attached element. MatchData falls back to Data whenever its text is
 * empty.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.Design.Editors;
using RaltaRix.Adapters.Web.Controls;
using Torrovio.Exceptions;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Siebel
{
    /// <summary>
    /// SiebelNavItem - Encapsualtes Siebel Navigation Item.
    /// </summary>
    public class SiebelNavItem : ControlBase
    {
        #region Events

        /// <summary>
        /// Occurs after the child control navigates within Siebel.
        /// </summary>
        [MemberAlias("Siebel.Navigated")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public event EventHandler Navigated
        {
            add { Events.AddHandler(NavigatedEvent, value); }
            remove { Events.RemoveHandler(NavigatedEvent, value); }
        }
        /// <summary>
        /// Key object that identifies this event's handlers in the Events list.
        /// </summary>
        private static readonly object NavigatedEvent = new object();

        /// <summary>
        /// Occurs before the child control navigates within Siebel.
        /// </summary>
        [MemberAlias("Siebel.Navigating")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public event CancelEventHandler Navigating
        {
            add { Events.AddHandler(NavigatingEvent, value); }
            remove { Events.RemoveHandler(NavigatingEvent, value); }
        }
        private static readonly object NavigatingEvent = new object();

        #endregion Events

        private ITarget mTarget;
        private ISiebelNavElement mSiebelNav;

        /// <summary>
        /// Runs for every navigation the element reports, not just this item's, and the match test
        /// filters out the others.
        /// </summary>
        protected void OnNavigating(object sender, SiebelNavEventArgs args)
        {
            // Copies Data into the match text when no pattern is set, so an unconfigured item
            // matches on its own navigation data.
            if ((MatchData == TextMatchData.Empty) || (MatchData.Text == string.Empty))
                MatchData.Text = Data;

            if (MatchData.IsMatch(args.Data))
            {
                CancelEventArgs ev = new CancelEventArgs();
                // Handlers run synchronously here, so a cancel can still reach args.Cancel and
                // stop the Siebel navigation.
                FireEvent(NavigatingEvent, ev);
                if (ev.Cancel)
                {
                    args.Cancel = true;
                    return;
                }
                // Raised only when no Navigating handler cancelled, and queued asynchronously
                // rather than run inline.
                FireEventAsynchronously(NavigatedEvent, EventArgs.Empty);
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override ITarget Target
        {
            // Null until AttachTarget runs, and null again after DetachTarget.
            get { return mTarget; }
        }


        private string mData;
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Data
        {
            get { return mData; }
            set { mData = value; }
        }

        private TextMatchData mMatchData = TextMatchData.Empty;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public TextMatchData MatchData
        {
            get
            {
                // Lazy default: while the match text is empty, each read copies Data into it.
                if (mMatchData.Text == string.Empty) mMatchData.Text = Data;
                return mMatchData;
            }
            set
            {
                // A null assignment becomes TextMatchData.Empty instead of being stored, so the
                // getter's Text access never meets null.
                if (value == null)
                {
                    mMatchData = TextMatchData.Empty;
                    return;
                }
                mMatchData = value;
            }
        }

        /// <summary>
        /// The Navigate method to puts Siebel into navigation mode using the current data.
        /// </summary>
        [MemberAlias("Siebel.Navigate")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public void Navigate()
        {
            // Checks a target is attached before mSiebelNav is used.
            VerifyTarget();

            // Only null is rejected; an empty string is passed on to the element.
            if (mData == null)
            {
                throw new InvalidOperationException("Navigation data is null.");
            }

            mSiebelNav.Navigate(mData);
        }


        #region Target

        protected override void AttachTarget(ITarget target)
        {
            // Any target that is not a Siebel nav element throws before any field changes.
            if (!(target is ISiebelNavElement))
            {
                throw new BaseApplicationException("Target does not implement ISiebelNav.");
            }
            mTarget = target;

            mSiebelNav = (ISiebelNavElement)target;
            // This subscription routes Siebel navigations to OnNavigating, and DetachTarget must
            // remove it.
            mSiebelNav.Navigating += new SiebelNavEventHandler(OnNavigating);
        }

        protected override void DetachTarget()
        {
            // A new delegate removes the earlier one because delegates compare equal by target and
            // method. Clearing the fields afterwards makes Navigate fail its target check.
            mSiebelNav.Navigating -= new SiebelNavEventHandler(OnNavigating);
            mTarget = null;
            mSiebelNav = null;
        }

        #endregion
    }
}
