/*
 * Describes one link between two connection blocks through their part ids and member names,
 * flagged as an execution link or a decision link.
 */
using Newtonsoft.Json;

namespace Torrovio.ProjectAnalysis.Models
{
	/// <summary>
	/// Link model.
	/// </summary>
	public class LinkModel : BaseAnalysisModel
	{
		/// <summary>
		/// Gets or sets the part ID of this link.
		/// </summary>
		/// <value>The part ID.</value>
		public int PartId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the part ID of the from connectable.
		/// </summary>
		/// <value>The part ID.</value>
		public int FromPartId
		{
			// Matches the PartId of the block where the link starts.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the destination connection block.
		/// </summary>
		/// <value>The destination connection block.</value>
		[JsonIgnore]
		public ConnectionBlockModel ToBlock
		{
			// Because this is JsonIgnore, it is not restored on deserialization; ToPartId is the
			// persisted reference to the destination block.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the part ID of the to connectable.
		/// </summary>
		/// <value>The part ID.</value>
		public int ToPartId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the name of the from member.
		/// </summary>
		/// <value>The name of the from member.</value>
		public string FromMemberName
		{
			// Member on the source block that the link leaves from, paired with ToMemberName on
			// the destination block.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the name of the to member.
		/// </summary>
		/// <value>The name of the to member.</value>
		public string ToMemberName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this link is an execution link.
		/// </summary>
		/// <value><c>true</c> if this link is an execution link; otherwise, <c>false</c>.</value>
		public bool IsExecutionLink
		{
			// Independent of IsDecisionLink; this class does not stop both flags from being set.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this link is a decision link.
		/// </summary>
		/// <value><c>true</c> if this link is a decision link; otherwise, <c>false</c>.</value>
		public bool IsDecisionLink
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the decision value.
		/// </summary>
		/// <value>The decision value.</value>
		public string DecisionValue
		{
			// Stored as a plain string, with no check against IsDecisionLink.
			get;
			set;
		}
	}
}
