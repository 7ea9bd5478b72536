using Torrovio.Shared;
using System.Collections.Generic;

namespace Torrovio.Studio.Models
{
	/// <summary>Represents the model of the settings file.</summary>
	/// <example>
	/// 	<code>
	/// 		{
	///   "Settings": {
	///     "Debugging.Event.Log": {
	///       "Enabled": true
	///     },
	///     "Debugging.Recorder.Capture": {
	/// 			// This can also be represented as 'null'
	///       "Value": Ignore,
	///       "ValueData": [
	///         { "Id": "A7D08D88F574A65E", "Value": "Capture" },
	///         { "Id": "000348A53B07245A", "Value": "Capture" },
	///         { "Id": "A8D08D76AB74A688", "Value": Ignore", }
	///       ]
	///     },
	///     "Debugging.Recorder.FindSynchronize": {
	///       "Value": Synchronize,
	///       "ValueData": [
	///         { "Id": "A9D08D7D3474A6A4", "Value": Synchronize" }
	///       ]
	///     },
	///     "Debugging.Recorder.InvokeSynchronize": {
	///       "Value": Synchronize,
	///       "ValueData": [
	///         { "Id": "A9D08D7D3474A6A4", "Value": Synchronize" }
	///       ]
	///     },
	///     "Debugging.Recorder.WaitIgnore": {
	///       "Value": 1000,
	///       "ValueData": [
	///         { "Id": "A7D08D74177355DF", Value": 1000 },
	///         { "Id": "000348A53B07245A", Value": 2000 },
	///         { "Id": "A8D08D76AB74A688", Value": Ignore }
	///       ]
	///     },
	///     "Debugging.Recorder.WaitSynchronize": {
	///       "Value": Synchronize,
	///       "ValueData": [
	///         { "Id": "A9D08D7D3474A6A4", "Value": Synchronize" }
	///       ]
	///     }
	///   }
	/// }
	/// 		</code>
	/// 	</example>
	[Configuration(SHELL_SETTINGS, ConfigurationLocation.UserProfile, ConfigurationBehavior.Writable, MustExist = false)]
	public class SettingsModel
	{
		/// <summary>The file name of the shell settings.</summary>
		public const string SHELL_SETTINGS = "TorrovioStudioSettings.json";

		/// <summary>Gets the settings.</summary>
		/// <value>The settings.</value>
		public IDictionary<string, IDictionary<string, object>> Settings { get; set; } = new Dictionary<string, IDictionary<string, object>>();
	}
}
