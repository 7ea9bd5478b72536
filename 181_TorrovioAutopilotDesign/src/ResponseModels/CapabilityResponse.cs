/*
 * Pairs a capability name with its string inputs, keyed by input name; the inputs dictionary
 * starts empty rather than null.
 */
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class CapabilityResponse
  {
    public string CapabilityName { get; set; }
    public Dictionary<string, string> Inputs { get; set; } = new Dictionary<string, string>();
  }
}
