/*
 * Lists the kinds of OpenUI elements, with Unsupported for anything else.
 */
namespace RaltaRix.Adapters.Siebel.SiebelOpenUI
{
  public enum SiebelOpenUIType
  {
    NavControl,
    NavItem,
    View,
    List,
    Control,
    Unsupported
  }
}
