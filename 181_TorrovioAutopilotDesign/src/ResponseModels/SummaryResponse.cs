/*
 * Wraps a single summary string.
 */
namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class SummaryResponse
  {
    public string Summary { get; set; }

  }
}
