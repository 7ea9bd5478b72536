/*
 * Carries only the identifier of an autopilot response.
 */
namespace Torrovio.Design.Models
{
	public class AutopilotResponse
	{
		public string ResponseId { get; set; }
	}
}
