/*
 * Base for a fitting, which pairs a component identity and a reflected member on an incoming side
 * and on an outgoing side. Besides plain state for those pairs, display name, port visibility and
 * deletability, it remembers the FittingCollection that owns it, from which FittingGroup is read,
 * and raises DisplayNameChanged on each DisplayName set. Matches compares two fittings side by
 * side on identity, member name, member kind and property type. Dispose clears the member, owner
 * and service provider references.
 */
using System;
using System.Reflection;

using RaltaRix;
using RaltaRix.Reflection;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
    /// <summary>
    /// The base class for fittings providing the base implementation.
    /// </summary>
    public abstract class BaseFitting : IDisposable
    {
        #region [members]

        /// <summary>
        /// Gets the fitting type.
        /// </summary>
        public abstract FittingType FittingType
        {
            get;
        }

        #endregion

        #region [ctor]

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="serviceProvider">The destination <see cref="IServiceProvider"/> for this instance.</param>
        protected BaseFitting(IServiceProvider serviceProvider)
        {
            // A null provider fails construction with ServiceNotAvailableException rather than
            // ArgumentNullException; the provider is otherwise only cleared in Dispose.
            mServiceProvider = serviceProvider;
            if(mServiceProvider == null)
            {
                throw new ServiceNotAvailableException(typeof(IServiceProvider));
            }
        }

        #endregion

        #region [public IBaseFitting implementation]
        /// <summary>
        /// Raised when the <see cref="DisplayName"/> property is changed.
        /// </summary>
        public event EventHandler DisplayNameChanged;

        /// <summary>
        /// Gets/sets the collection containing this fitting.
        /// </summary>
        public FittingCollection Owner
        {
            get
            {
                return mOwner;
            }
            set
            {
                mOwner = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="FittingGroup"/> for this fitting.
        /// </summary>
        public FittingGroup FittingGroup
        {
            get
            {
                // Valid only once a collection has set Owner; reading it earlier throws
                // NullReferenceException.
                if(mOwner == null)
                {
                    throw new NullReferenceException("Fitting is not part of a collection.");
                }

                return mOwner.FittingGroup;
            }
        }

        /// <summary>
        /// Gets/sets the identity of the incoming component.
        /// </summary>
        public virtual ComponentIdentity InComponentId
        {
            get
            {
                return mInComponentId;
            }
            set
            {
                mInComponentId = value;
            }
        }

        /// <summary>
        /// Gets/sets the identity of the outgoing component.
        /// </summary>
        public virtual ComponentIdentity OutComponentId
        {
            get
            {
                return mOutComponentId;
            }
            set
            {
                mOutComponentId = value;
            }
        }

        /// <summary>
        /// Gets/sets the incoming member on the host specified by <see cref="InComponentId"/>.
        /// </summary>
        public virtual MemberInfo InMember
        {
            get
            {
                return mInMember;
            }
            set
            {
                mInMember = value;
            }
        }

        /// <summary>
        /// Gets/sets the outgoing member on the host specified by <see cref="OutComponentId"/>.
        /// </summary>
        public virtual MemberInfo OutMember
        {
            get
            {
                return mOutMember;
            }
            set
            {
                mOutMember = value;
            }
        }

        /// <summary>
        /// Gets/sets the display name for this fitting.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                return mDisplayName;
            }
            set
            {
                mDisplayName = value;
                // Raised on every set, even when the new name equals the old one.
                if(DisplayNameChanged != null)
                {
                    DisplayNameChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets/sets the name of the type that will block this fitting in a dialog.
        /// </summary>
        public virtual string FittingBlockType
        {
            get
            {
                return mFittingBlockType;
            }
            set
            {
                mFittingBlockType = value;
            }
        }

        /// <summary>
        /// Gets/sets a value indicating whether the in port is hidden.
        /// </summary>
        public virtual bool HideInPort
        {
            get
            {
                if (this.mHideInPort) return true;
                return this.mHideInPort;
            }
            set
            {
                this.mHideInPort = value;
            }
        }

        /// <summary>
        /// Gets/sets a value indicating whether the out port is hidden.
        /// </summary>
        public virtual bool HideOutPort
        {
            get
            {
                if (this.mHideOutPort) return true;
                return this.mHideOutPort;
            }
            set
            {
                this.mHideOutPort = value;
            }
        }

        /// <summary>
        /// Gets a value indicating if this fitting can be deleted.
        /// </summary>
        public virtual bool Deletable
        {
            // The field starts false, so a fitting is not deletable until a caller sets it.
            get
            {
                return mDeletable;
            }
            set
            {
                mDeletable = value;
            }
        }

        /// <summary>
        /// Determines if this instance matches the specified fitting.
        /// </summary>
        /// <param name="fitting">The fitting to test against this instance.</param>
        /// <returns>Whether the specified fitting matches this instance.</returns>
        public bool Matches(BaseFitting fitting)
        {
            // Incoming side: a fitting with no InMember matches only one that also has none;
            // otherwise identity, member name, member kind and, for properties, property type must
            // all agree.
            if(InMember == null)
            {
                if(fitting.InMember != null)
                {
                    return false;
                }
            }

            if(InMember != null)
            {
                if(InComponentId != fitting.InComponentId)
                {
                    return false;
                }

                if(fitting.InMember == null)
                {
                    return false;
                }

                if(fitting.InMember.Name != InMember.Name)
                {
                    return false;
                }

                if(fitting.InMember.MemberType != InMember.MemberType)
                {
                    return false;
                }

                // Only tested when the other member is a PropertyInfo; MemberType has already
                // matched, so this instance's member is a property too and the cast holds.
                if(fitting.InMember is PropertyInfo)
                {
                    Type inType = ((PropertyInfo)InMember).PropertyType;
                    Type outType = ((PropertyInfo)fitting.InMember).PropertyType;

                    if(inType != outType)
                    {
                        return false;
                    }
                }
            }

            // When each fitting's OutMember is the same object as its own InMember, the outgoing
            // side repeats the incoming side just checked, so the result is true with no further
            // tests; two fittings with all four members null also end here.
            if(fitting.OutMember == fitting.InMember && OutMember == InMember)
            {
                return true;
            }

            // Outgoing side follows the same rules as the incoming side, using OutComponentId and
            // OutMember.
            if(OutMember == null)
            {
                if(fitting.OutMember != null)
                {
                    return false;
                }
            }

            if(OutMember != null)
            {
                if(OutComponentId != fitting.OutComponentId)
                {
                    return false;
                }

                if(fitting.OutMember == null)
                {
                    return false;
                }

                if(fitting.OutMember.Name != OutMember.Name)
                {
                    return false;
                }

                if(fitting.OutMember.MemberType != OutMember.MemberType)
                {
                    return false;
                }

                if(fitting.OutMember is PropertyInfo)
                {
                    // Here inType holds this instance's OutMember type and outType the other
                    // fitting's; the names do not refer to sides.
                    Type inType = ((PropertyInfo)OutMember).PropertyType;
                    Type outType = ((PropertyInfo)fitting.OutMember).PropertyType;

                    if(inType != outType)
                    {
                        return false;
                    }
                }
            }

            // Reached when every present member passed; fittings that differ only in display name,
            // port visibility, block type or deletability still match.
            return true;
        }

        #endregion

        #region [private members]
        private ComponentIdentity mInComponentId;
        private ComponentIdentity mOutComponentId;
        private MemberInfo mInMember;
        private MemberInfo mOutMember;

        /// <summary>
        /// Block type name used unless a caller sets another.
        /// </summary>
        private string mFittingBlockType = "RaltaRix.Automation.Design.ConnectionBlocks.FittingBlock";
        private string mDisplayName;
        /// <summary>
        /// Set through Owner by the holding collection; FittingGroup reads through it.
        /// </summary>
        private FittingCollection mOwner;

        private bool mHideInPort;
        private bool mHideOutPort;

        private bool mDeletable;

        private IServiceProvider mServiceProvider;

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this instance
        /// </summary>
        public virtual void Dispose()
        {
            // Only references are cleared; DisplayNameChanged subscribers and the component
            // identities are left as they are.
            mInMember = null;
            mOutMember = null;
            mOwner = null;
            mServiceProvider = null;
        }

        #endregion
    }
}
