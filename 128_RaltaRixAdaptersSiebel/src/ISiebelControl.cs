/*
 * Describes one Siebel form control for automation: its name, type, value and edit state, and
 * calls to move focus, toggle its popup and scroll it into view.
 */
namespace RaltaRix.Adapters.Siebel
{
  public interface ISiebelControl
  {
    bool IsReadyToInteract { get; set; }
    string Value { get; set; }
    string ControlName { get; }
    SiebelControlType ControlType { get; }
    bool Dirty { get; set; }
    bool Focused { get; }
    string Format { get; set; }
    bool ReadOnly { get; }
    int MaxLength { get; }
    void Focus();
    void HidePopup();
    void RemoveFocus();
    void ShowPopup();
    void SiebelScrollIntoView();
    /// <summary>
    /// The overload without a flag leaves the alignment choice to the implementation.
    /// </summary>
    void SiebelScrollIntoView(bool alignWithTop);
  }
}
