namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// The view the dialog service shows to edit a text match rule: it takes the
    /// <see cref="TextMatchData"/> to edit and gives back the edited one.
    /// </summary>
    public interface ITextMatchRuleEditorWindow
    {
    }
}
