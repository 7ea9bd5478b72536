/*
 * Defines the designer's navigation command as a fixed command-group GUID paired with number 7001,
 * which menus and handlers use to match it.
 */
using System;
using System.ComponentModel.Design;

namespace RaltaRix.Design
{
    public static class DesignerCommands
    {
        public const int CID_NAVIGATE_TO = 7001;
        
        private static readonly Guid mCommandGuid = new Guid("{78E040B6-E0FB-47E5-909A-903484F9CAD6}");
        #region Public Command IDs

        public static readonly CommandID NavigateTo = new CommandID(mCommandGuid, CID_NAVIGATE_TO);
        
        #endregion
    }
}
