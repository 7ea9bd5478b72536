/*
 * Holds what the old-project upgrade dialog returns: whether the upgrade was confirmed, and the
 * project path.
 */
namespace Torrovio.Upgrade
{
    public class OldProjectUpgradeDialogResult
    {
        public bool UpgradeConfirmed { get; set; }

        public string ProjectPath { get; set; }
    }
}
