using System.ComponentModel;

namespace RaltaRix.Messaging
{
    /// <summary>
    /// Message queue configuration.
    /// </summary>
	[TypeConverter(typeof(QueueConfigTypeConverter))]
    public class MessageQueueConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether this configuration is for a publisher.
        /// </summary>
        /// <value><c>true</c> for a publisher; otherwise, <c>false</c>.</value>
        public bool IsPublisher
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the vendor type.
        /// </summary>
        /// <value>
        /// The vendor type.
        /// </value>
        public string VendorType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection string values.
        /// </summary>
        /// <value>
        /// The connection string values.
        /// </value>
        public string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Overrides the to string method.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This returns VendorType as it is, which is null when it is unset.
            return VendorType;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid
        {
            get
            {
                // Both the vendor type and the connection string must be non-empty. IsPublisher
                // plays no part, and values of only whitespace still count as valid.
                return !string.IsNullOrEmpty(VendorType) && !string.IsNullOrEmpty(ConnectionString);
            }

        }
    }
}
