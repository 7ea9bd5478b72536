/*
 * Holds an ordered list of fittings tied to one FittingGroup. Three dictionaries index the
 * fittings by display name, out-member name and in-member name for fast lookup. Add and Insert set
 * the fitting's Owner and fill the indexes. Both Remove overloads clear the indexes before
 * removing from the list, and the indexer's setter is built from Remove and Insert. Lookups return
 * null instead of throwing when a key is missing.
 */
using RaltaRix.TypeManagement;
using System;
using System.Collections.Generic;

namespace RaltaRix.Automation
{
    /// <summary>
    /// Maintains a list of Fittings for particular local members
    /// </summary>
    public class FittingCollection : Collection
    {
        private FittingGroup mFittingGroup;

        /// <summary>
        /// The indexes map a key to a single fitting. If a second fitting is added with the same
        /// key, it replaces the earlier entry. A fitting whose in-member or out-member is null is
        /// left out of that index.
        /// </summary>
        private Dictionary<String, BaseFitting> mFittingsFromName = new Dictionary<string, BaseFitting>();
        private Dictionary<string, BaseFitting> mFittingsFromInMemberName = new Dictionary<string, BaseFitting>();
        private Dictionary<string, BaseFitting> mFittingsFromOutMemberName = new Dictionary<string, BaseFitting>();

        #region Constructors

        /// <summary>
        /// The parameterless constructor uses FittingGroup.Unknown.
        /// </summary>
        public FittingCollection()
        {
            this.mFittingGroup = RaltaRix.Automation.FittingGroup.Unknown;
        }

        public FittingCollection(FittingGroup group)
        {
            this.mFittingGroup = group;
        }

        #endregion

        #region Properties

        public FittingGroup FittingGroup
        {
            get { return mFittingGroup; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The three lookups follow the same pattern: a missing key returns null. A null name
        /// throws, which is the normal Dictionary behavior.
        /// </summary>
        public BaseFitting GetFitting(String name)
        {
            if (!this.mFittingsFromName.ContainsKey(name))
                return null;

            return this.mFittingsFromName[name];
        }

        public BaseFitting GetFittingByInMemberName(String name)
        {
            if (!this.mFittingsFromInMemberName.ContainsKey(name))
                return null;

            return this.mFittingsFromInMemberName[name];
        }

        public BaseFitting GetFittingByOutMemberName(String name)
        {
            if (!this.mFittingsFromOutMemberName.ContainsKey(name))
                return null;

            return this.mFittingsFromOutMemberName[name];
        }

        /// <summary>
        /// Appends the fitting to the end of the list and registers its current names in the
        /// indexes. The keys are taken at this moment.
        /// </summary>
        public void Add(BaseFitting fitting)
        {
            fitting.Owner = this;
            this.List.Add(fitting);
            this.mFittingsFromName[fitting.DisplayName] = fitting;
            if (fitting.OutMember != null)
                this.mFittingsFromOutMemberName[fitting.OutMember.Name] = fitting;
            if (fitting.InMember != null)
                this.mFittingsFromInMemberName[fitting.InMember.Name] = fitting;
        }

        /// <summary>
        /// When beforeFitting is not in the list, the new fitting is appended instead of inserted.
        /// </summary>
        public void InsertBefore(BaseFitting fitting, BaseFitting beforeFitting)
        {
            if (fitting == null)
                throw new ArgumentNullException("fitting");
            if (beforeFitting == null)
                throw new ArgumentNullException("beforeFitting");

            int iIndex = this.IndexOf(beforeFitting);
            if (iIndex == -1)
                this.Add(fitting);
            else
                this.Insert(iIndex, fitting);
        }

        /// <summary>
        /// Inserts at the index after afterFitting. Example: for [A, B], inserting after A uses
        /// index 1, giving [A, new, B]. An afterFitting that is not found falls back to appending.
        /// </summary>
        public void InsertAfter(BaseFitting fitting, BaseFitting afterFitting)
        {
            if (fitting == null)
                throw new ArgumentNullException("fitting");
            if (afterFitting == null)
                throw new ArgumentNullException("afterFitting");

            int iIndex = this.IndexOf(afterFitting);
            if (iIndex == -1)
                this.Add(fitting);
            else
                this.Insert(iIndex + 1, fitting);
        }

        public void Insert(int index, BaseFitting fitting)
        {
            fitting.Owner = this;
            this.List.Insert(index, fitting);
            this.mFittingsFromName[fitting.DisplayName] = fitting;
            if (fitting.OutMember != null)
                this.mFittingsFromOutMemberName[fitting.OutMember.Name] = fitting;
            if (fitting.InMember != null)
                this.mFittingsFromInMemberName[fitting.InMember.Name] = fitting;
        }

        /// <summary>
        /// The indexer returns null for an out-of-range index, so index cleanup is skipped then.
        /// The list removal still runs with that index.
        /// </summary>
        public void Remove(int index)
        {
            BaseFitting fitting = (BaseFitting)this[index];
            if (fitting != null)
            {
                this.mFittingsFromName.Remove(fitting.DisplayName);
                if (fitting.OutMember != null)
                    this.mFittingsFromOutMemberName.Remove(fitting.OutMember.Name);
                if (fitting.InMember != null)
                    this.mFittingsFromInMemberName.Remove(fitting.InMember.Name);
            }

            this.List.RemoveAt(index);
        }

        /// <summary>
        /// Does nothing when the fitting is not in the list.
        /// </summary>
        public void Remove(BaseFitting fitting)
        {
            if (this.Contains(fitting))
            {
                this.mFittingsFromName.Remove(fitting.DisplayName);
                if (fitting.OutMember != null)
                    this.mFittingsFromOutMemberName.Remove(fitting.OutMember.Name);
                if (fitting.InMember != null)
                    this.mFittingsFromInMemberName.Remove(fitting.InMember.Name);
                this.List.Remove(fitting);
            }
        }

        public BaseFitting GetItem(int Index)
        {
            return List[Index] as BaseFitting;
        }

        public int IndexOf(BaseFitting fitting)
        {
            return this.List.IndexOf(fitting);
        }

        public bool Contains(BaseFitting fitting)
        {
            return this.List.Contains(fitting);
        }

        /// <summary>
        /// The getter returns null for an index outside 0 to Count-1 instead of throwing.
        /// </summary>
        public BaseFitting this[int index]
        {
            get
            {
                if (index < 0 || index >= this.List.Count)
                    return null;
                return List[index] as BaseFitting;
            }
            set
            {
                // Replacing is removing the old fitting and inserting the new one in its place.
                this.Remove(index);
                this.Insert(index, value);
            }
        }

        #endregion
    }
}
