/*
 * Carries one translator update offered in the update dialog: the target and its current and new
 * versions, the translator entry whose signature status the dialog fills in, and the Selected flag
 * that the dialog's checkboxes set.
 */
using RaltaRix.Adapters.ExpressTranslators;


namespace RaltaRix.ExpressTranslators.Design
{
    [System.Diagnostics.DebuggerDisplay("{Id} - {CurrentVersion} - {NewVersion}")]
    public class ExpressTranslatorUpdateEntry
    {
        public string Id { get; set; }

        public string TargetTypeName { get; set; }

        public string CurrentVersion { get; set; }

        public string NewVersion { get; set; }

        public string CodeFile { get; set; }

        public IExpressTranslatorEntry Entry { get; set; }

        public bool Selected { get; set; }
    }
}
