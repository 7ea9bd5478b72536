namespace RaltaRix.Connectors.Citrix.ICAClient
{
	/// <summary>
	/// Client side of the Citrix connection: the listener that creates the connector form
	/// a <see cref="CitrixConnectorThread"/> hosts.
	/// </summary>
	public class ClientCitrixListener
	{
		/// <summary>
		/// Creates the connector form that launches the Citrix ICA client.
		/// </summary>
		public ConnectorBase CreateConnector()
		{
			return new CitrixConnector();
		}
	}
}
