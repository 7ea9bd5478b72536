/*
 * Typed wrapper that passes every operation on BaseLink items straight to the inherited List, so
 * callers add, remove, find and index links without casts.
 */
namespace RaltaRix.Automation.Links
{
    using RaltaRix;

    /// <summary>
    /// Collection for links.
    /// </summary>
    public class LinkCollection : Collection
    {
        /// <summary>
        /// Adds a <see cref="BaseLink"/> to this collection.
        /// </summary>
        /// <param name="link"><see cref="BaseLink"/> to add to the collection.</param>
        public void Add(BaseLink link)
        {
            // No checks are made here, so any restriction on duplicates or null entries comes from
            // the inherited List.
            List.Add(link);
        }
        /// <summary>
        /// Removes the link at the specified index.
        /// </summary>
        /// <param name="index">Index.</param>
        public void Remove(int index)
        {
            // Removes by position; the index is passed to RemoveAt unchanged.
            List.RemoveAt(index);
        }
        /// <summary>
        /// Removes a specific link.
        /// </summary>
        /// <param name="link"><see cref="BaseLink"/>.</param>
        public void Remove(BaseLink link)
        {
            List.Remove(link);
        }
        /// <summary>
        /// Gets the <see cref="BaseLink"/> at the specified index.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <returns><see cref="BaseLink"/>.</returns>
        public BaseLink this[int index]
        {
            // The as cast returns null rather than throwing when the stored item is not a
            // BaseLink.
            get { return List[index] as BaseLink; }
        }
        /// <summary>
        /// Returns the index of a specified <see cref="BaseLink"/>.
        /// </summary>
        /// <param name="link"><see cref="BaseLink"/>.</param>
        /// <returns>Index.</returns>
        public int IndexOf(BaseLink link)
        {
            // Lookup and Contains compare by the List's own equality, so they find the same link
            // object that was added.
            return List.IndexOf(link);
        }
        /// <summary>
        /// Returns true if the link is in the collection.
        /// </summary>
        /// <param name="link"><see cref="BaseLink"/>.</param>
        public bool Contains(BaseLink link)
        {
            return List.Contains(link);
        }
    }
}
