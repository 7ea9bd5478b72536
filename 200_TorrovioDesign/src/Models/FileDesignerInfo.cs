/*
 * Pairs a DesignerViewAttribute with the view type it describes. Both are required, and ViewType
 * can be replaced only from within the assembly or from subclasses.
 */
using System;
using System.Diagnostics;
using Torrovio.Core;

namespace Torrovio.Design.Models
{
    [DebuggerDisplay("{Attribute.KnownFileType}")]
    public class FileDesignerInfo
    {
        public DesignerViewAttribute Attribute { get; }
        public Type ViewType { get; protected internal set; }

        public FileDesignerInfo(DesignerViewAttribute attribute, Type viewType)
        {
            if (attribute == null) throw new ArgumentNullException(nameof(attribute));

            if (viewType == null) throw new ArgumentNullException(nameof(viewType));

            Attribute = attribute;
            ViewType = viewType;
        }
    }
}
