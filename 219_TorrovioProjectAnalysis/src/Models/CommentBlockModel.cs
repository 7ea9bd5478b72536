/*
 * Free-text comment block of an automation that also carries the inherited RequestedPropertyValues
 * dictionary.
 */
namespace Torrovio.ProjectAnalysis.Models
{
	/// <summary>
	/// Comment block model.
	/// </summary>
	public class CommentBlockModel : BaseAnalysisModel
	{
		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get;
			set;
		}
	}
}
