using System;

namespace RaltaRix.TypeManagement
{
    /// <summary>
    /// Identity is the name alone: Equals and GetHashCode use mName with ordinal comparison, so two
    /// instances with the same name count as the same entry in any collection.
    /// </summary>
    public class ReferenceItem : IReference
    {
        /// <remarks>
        /// This member holds the name for the assembly that this object represents.
        /// </remarks>
        protected string mName = string.Empty;

        /// <remarks>
        /// Public constructor.
        /// </remarks>
        public ReferenceItem(string name)
        {
            // Only null is rejected; an empty name is accepted here.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            mName = name;
        }

        /// <remarks>
        /// Provides support for base and derived classes to extend ToString().
        /// </remarks>
        public override string ToString()
        {
            return mName;
        }

        /// <remarks>
        /// Returns the standard bool = true if the provided object is the same as this object.
        /// </remarks>
        public override bool Equals(object obj)
        {
            IReference reference = obj as IReference;
            if (reference == null)
            {
                return false;
            }
            return mName == reference.Name;
        }

        /// <remarks>
        /// Returns the hash code of the name of this reference.
        /// </remarks>
        public override int GetHashCode()
        {
            return mName.GetHashCode();
        }

        #region IReferenceItem Members

        /// <remarks>
        /// Method for getting the Name.
        /// </remarks>
        public string Name
        {
            get { return mName; }
        }

        #endregion

    }
}
