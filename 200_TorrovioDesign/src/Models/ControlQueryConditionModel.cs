/*
 * Query condition on a control property: the control's id and name, the property and return types,
 * the compared value, and a case flag that defaults to true.
 */
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Design.Models
{
	public class ControlQueryConditionModel : BaseQueryConditionModel
	{
		private const string IGNORE_CASE_TEXT = "ignore case";

		public string ControlId { get; set; }
		
		public string ControlName { get; set; }
		
		public PropertyType PropertyType { get; set; }

		public PropertyReturnType PropertyReturnType { get; set; }
		
		public object Value { get; set; }

		public bool IgnoreCase { get; set; } = true;

		/// <summary>
		/// The space is added every time, so when IgnoreCase is false the text ends in a trailing
		/// space.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public string RelationshipDisplayText => Relationship.GetEnumDescription() + " " + (IgnoreCase ? IGNORE_CASE_TEXT : string.Empty);
	}
}
