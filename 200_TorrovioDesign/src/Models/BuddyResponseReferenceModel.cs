/*
 * A titled link cited by a buddy response.
 */
namespace Torrovio.Design.Models
{
	public class BuddyResponseReferenceModel
	{
		public string Title { get; set; }
		public string Url { get; set; }
	}
}
