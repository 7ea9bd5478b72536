/*
 * Messaging contracts. A message component holds a connector, a publisher flag and a queue
 * configuration. The connector carries the vendor, connection string, destinations and property
 * objects. Two property interfaces move settings in and out as dictionaries keyed by string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeracodeAttributes;

namespace RaltaRix.Messaging
{
    #region IMessageComponent

    public interface IMessageComponent
    {
        String MessageVendorType { get; }
        IMessageConnector GetMessageConnector();
        /// <summary>
        /// The connector is read and written through a pair of methods rather than a property.
        /// </summary>
        void SetMessageConnector( IMessageConnector value );
        bool IsPublisher { get; }
        MessageQueueConfiguration QueueConfiguration { get; set; }
    }

    #endregion

    #region IMessageConnector

    public interface IMessageConnector
    {
        object MessagePropertiesObject { get; set; }
        object MessageSubPropertiesObject { get; set; }
        String ConnectionString { get; }
        String Vendor { get; }
        /// <summary>
        /// IsPublisher is settable here but read-only on IMessageComponent.
        /// </summary>
        bool IsPublisher { get; set; }
        bool IsTopic { get; }

        String Destination { get; }
        String ReplyDestination { get; }

        /// <summary>
        /// The parameter IsPublisher has the same name as the property. Inside an implementation an
        /// unqualified IsPublisher refers to the parameter, and the property needs
        /// this.IsPublisher.
        /// </summary>
        void SetProperties(bool IsPublisher, IDictionary<string, Object> table);

        string GetPropertiesString();
    }

    #endregion

    #region IMessageConnectorProperties

    public interface IMessageConnectorProperties
    {
        void SetProperties( IDictionary< string, Object > properties );
        IDictionary< string, Object > GetProperties();
    }

    #endregion

    #region IMessageSubscriberProperties

    public interface IMessageSubscriberProperties
    {
        void SetProperties(IDictionary<string, Object> properties);
        IDictionary<string, Object> GetProperties();
    }

    #endregion
}
