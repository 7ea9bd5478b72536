/*
 * Plain data for one automation step: its type, number, name, description, colours, application
 * type, context, category and tier. RASL is virtual, so derived steps can override how it is
 * stored or computed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using Torrovio.Design.Models;

namespace Torrovio.Design.Models
{
	public class BaseAutomationStep
	{
		public string StepType { get; set; }
		public string StepNumber { get; set; }
		public string StepName { get; set; }
		public string StepDescription { get; set; }
		public virtual string RASL { get; set; }
		public Color StepColor { get; set; }
		public Color StepTextColor { get; set; }
		public string ApplicationType { get; set; }
		public string AutomationContext { get; set; }
		public string AutomationCategory { get; set; }
		public string Tier { get; set; }
	}
}
