/*
 * Records a current parameter, its core entity and the parameter it was matched to, all as plain
 * strings.
 */
namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class ParameterItem
  {
    public string CurrentParameter { get; set; }
    public string CoreEntity { get; set; }
    public string MatchedParameter { get; set; }

  }
}
