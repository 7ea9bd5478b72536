/*
 * Holds XML as a string and signals when its context changes.
 */
using System;
namespace RaltaRix.Automation
{
	public interface IConnectableXMLContainer
	{
		string StringXML { get; set; }
		event EventHandler ContextChanged;
	}

}
