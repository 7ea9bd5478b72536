/*
 * Carries a remote call's outcome back to the caller. It holds a status, the result as an
 * ObjectInfo, error text and exception type for rethrowing, and out parameters, with JSON names
 * set by attributes.
 */
using Newtonsoft.Json;
using Torrovio.Shared.Remoting.Common;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torrovio.Shared.Remoting
{
	public class ReturnInfo
	{
		[DefaultValue(ResultStatus.Unknown)]
		public ResultStatus Status { get; set; }

		[JsonProperty("Result")]
		public ObjectInfo ResultObjectInfo { get; set; }

		[JsonProperty("Error")]
		public string ErrorMessage { get; set; }

		public string ErrorDetails { get; set; }

		public string ExceptionType { get; set; }

		/// <summary>
		/// Get-only and initialized, so the list is never null; callers add to it rather than
		/// replace it.
		/// </summary>
		[JsonProperty("OutParams")]
		public List<OutParamInfo> OutParamInfos { get; } = new List<OutParamInfo>();
	}
}
