using System.Collections.Generic;

namespace Torrovio.ProjectAnalysis.Models
{
	/// <summary>
	/// Base analysis model.
	/// </summary>
	public abstract class BaseAnalysisModel
	{
		/// <summary>
		/// Gets the requested property values.
		/// </summary>
		/// <value>The requested property values.</value>
		public Dictionary<string, object> RequestedPropertyValues { get; } = new Dictionary<string, object>();
	}
}
