/*
 * Wraps the list of parameter matches, which starts empty.
 */
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class ParameterMatchesResponse
  {
    public List<ParameterItem> Parameters { get; set; } = new List<ParameterItem>();
  }
}
