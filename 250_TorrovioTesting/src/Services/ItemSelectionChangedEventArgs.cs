/*
 * Carries the identity of a newly selected item with an event. Handlers can rely on Id being set
 * because the constructor rejects missing identities.
 */
namespace Torrovio.Testing.Services
{
    using System;
    using global::RaltaRix.Design;

    /// <summary>
    /// Item selection change event data.
    /// </summary>
    public class ItemSelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Identity of the item being selected.
        /// </summary>
        public ComponentIdentity Id { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemSelectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="id">Identity of the item being selected.</param>
        public ItemSelectionChangedEventArgs(ComponentIdentity id)
        {
            // Empty identities are rejected as well as null ones, and both are reported as
            // ArgumentNullException.
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            this.Id = id;
        }
    }
}
