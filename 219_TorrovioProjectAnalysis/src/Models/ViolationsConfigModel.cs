/*
 * User-level configuration of violation types keyed by code, starting as a sorted dictionary;
 * VIOLATION_CONFIG is the key used to load and save it.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;
using Torrovio.Shared;

namespace Torrovio.ProjectAnalysis.Models
{
	[Configuration("TorrovioStudioConfig", ConfigurationLocation.User)]
	public class ViolationsConfigModel
	{
		public const string VIOLATION_CONFIG = "Violation";

		public IDictionary<string, ViolationTypeModel> ViolationTypes { get; set; } = new SortedDictionary<string, ViolationTypeModel>();
	}
}
