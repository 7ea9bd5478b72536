using System;
using System.Security.Cryptography;
using Microsoft.Win32;
using RaltaRix.Utils;


namespace RaltaRix.Connectors.Citrix.ICAClient
{
	/// <summary>
	///		Delegate for ICAClient events
	/// </summary>
	public delegate void CitrixEventHandler(CitrixEventArgs args);
}
