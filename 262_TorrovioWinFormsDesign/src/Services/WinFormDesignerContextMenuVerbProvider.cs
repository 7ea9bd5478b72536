/*
 * Supplies context-menu verbs for a design surface. Non-root selections get a fixed list of
 * layering and clipboard commands; nothing is returned when the root is selected or the provider
 * is read-only.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using Torrovio.Design.Services;

namespace Torrovio.WinForms.Design.Services
{
    public class WinFormDesignerContextMenuVerbProvider : IDesignerContextMenuVerbProvider
    {
        private bool mReadOnly;

        /// <summary>
        /// Without this call, mReadOnly stays false and the full verb list is returned.
        /// </summary>
        public void Initialize(bool readOnly)
        {
            mReadOnly = readOnly;
        }

        /// <summary>
        /// Override the default verbs to add our own.
        /// Returned verbs could be retrieved from Windows.Form.Design.ControlDesigner.Verbs property.
        /// </summary>
        public IEnumerable<DesignerVerb>? GetVerbs(IDesignerHost designerHost, bool rootComponentSelection)
        {
            // Returning null rather than an empty list signals that no verbs are offered.
            if (rootComponentSelection || mReadOnly)
                return null;

            return new List<DesignerVerb>
            {
                CreateDesignerVerb("Bring to front", StandardCommands.BringToFront),
                CreateDesignerVerb("Send to back", StandardCommands.SendToBack),
                CreateDesignerVerb(string.Empty, null),
                CreateDesignerVerb("Cut", StandardCommands.Cut),
                CreateDesignerVerb("Copy", StandardCommands.Copy),
                CreateDesignerVerb("Paste", StandardCommands.Paste),
                CreateDesignerVerb("Delete", StandardCommands.Delete),
            };
        }

        /// <summary>
        /// A null commandId creates a verb with empty text and no CommandID, placed between the
        /// layering and clipboard groups; any text passed with it is ignored. Every verb gets an
        /// empty handler.
        /// </summary>
        private DesignerVerb CreateDesignerVerb(string text, CommandID? commandId = null)
        {
            return commandId == null 
                ? new(string.Empty, static (s, a) => { }) 
                : new(text, static (s, a) => { }, commandId);
        }
    }
}
