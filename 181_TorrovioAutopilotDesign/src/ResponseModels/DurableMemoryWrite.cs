/*
 * Pairs a key with a value typed as object, so the value can be a string, a number or any nested
 * structure.
 */
namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class DurableMemoryWrite
  {
    public string Key { get; set; }
    public object Value { get; set; }
  }
}
