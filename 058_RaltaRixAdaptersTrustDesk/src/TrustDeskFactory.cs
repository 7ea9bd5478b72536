/*
 * Maps a target name to its adapter type, and only TtdComboBox is recognized.
 */
using System;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.TrustDesk
{
    [TargetFactory("TrustDesk Factory", "TrstDesk.exe", new string[] { })]
    public class TrustDeskFactory : WindowsTargetFactory
    {
        protected static Type? DetermineType(string targetName)
        {
            Type? targetType = null;

            // The comparison is ordinal and case-sensitive, so other spellings or any other name
            // return null.
            if (targetName.Equals("TtdComboBox"))
            {
                targetType = typeof(TtdComboBoxTarget);
            }

            return targetType;
        }
    }

}
