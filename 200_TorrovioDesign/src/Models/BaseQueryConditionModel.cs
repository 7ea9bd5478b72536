/*
 * Shared part of a query condition: an Id and a comparison operator that notify bindings, a code
 * expression, and where the compared value comes from.
 */
using Torrovio.RaltaRix.Query;
using Torrovio.Design.Services;
using Torrovio.Studio.Shared.Extensions;
using Newtonsoft.Json;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Design.Models
{
	public class BaseQueryConditionModel : BindableBase, IQueryCondition
	{
		private int mId;
		private CompareOperator mRelationship;

		public int Id
		{
			get => mId;
			set
			{
				mId = value;
				RaisePropertyChanged(nameof(Id));
			}
		}

		public CompareOperator Relationship
		{
			get => mRelationship;
			set
			{
				mRelationship = value;
				RaisePropertyChanged(nameof(Relationship));
			}
		}

		/// <summary>
		/// Expression in code format, not meant to be serialized
		/// </summary>
		[JsonIgnore]
		public string CodeExpression { get; set; }

		public ValueSource ValueSource { get; set; }

		/// <summary>
		/// Computed from ValueSource on every read; setting ValueSource notifies bindings of
		/// neither property.
		/// </summary>
		public bool IsParameter => ValueSource == ValueSource.Parameter;
	}
}
