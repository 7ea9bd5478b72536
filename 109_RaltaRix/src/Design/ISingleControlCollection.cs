/*
 * Control collection with a wait timeout and a Reverse method that returns the same interface
 * type.
 */
using System.Collections;
using VeracodeAttributes;

namespace RaltaRix.Design
{
    #region ISingleControlCollection

    public interface ISingleControlCollection : IEnumerable, ICollection
    {
        int ControlWaitTimeout
        { get; }
        ISingleControlCollection Reverse();
        /// <summary>
        /// The new keyword hides ICollection.Count, so code holding the ICollection type reaches
        /// the inherited member instead.
        /// </summary>
        new int Count { get; }
    }

    #endregion
}
