/*
 * Carries the ID of an object that the server dictionary has just removed, and is passed to
 * ObjectRemoved handlers.
 */
using System;

namespace Torrovio.Shared.Remoting.Server
{
    /// <summary>
    /// Contains information about <see cref="IServerObjectDictionary"/> dictionary events.
    /// </summary>
    public class ServerObjectEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the object identifier.
        /// </summary>
        /// <value>
        /// The object identifier.
        /// </value>
        public string ObjectId { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerObjectEventArgs"/> class.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <exception cref="ArgumentNullException">objectId</exception>
        public ServerObjectEventArgs(string objectId)
        {
            // A blank ID is rejected, so handlers always receive an ID with content.
            if (string.IsNullOrWhiteSpace(objectId))
            {
                throw new ArgumentNullException("objectId");
            }
            ObjectId = objectId;
        }
    }
}
