/*
 * Carries an automation's name, description, details and RASL text, plus a flag saying whether the
 * RASL is valid.
 */
namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class RaslResponse
  {
    public string AutomationName { get; set; }
    public string Description { get; set; }
    public string Details { get; set; }
    public string Rasl { get; set; }
    public bool IsValidRasl { get; set; }
  }
}
