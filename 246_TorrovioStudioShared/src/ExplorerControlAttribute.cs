using System;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Marks a control as (part of) an explorer of the workspace view; controls of one explorer type make one explorer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ExplorerControlAttribute : Attribute
    {
        public ExplorerControlAttribute(int displayOrder, KnownExplorerType explorerType, string displayName,
                                        ExplorerControlContentType contentType, Type explorerInterfaceType = null)
        {
            DisplayOrder = displayOrder;
            ExplorerType = explorerType;
            DisplayName = displayName;
            ContentType = contentType;
            ExplorerInterfaceType = explorerInterfaceType;
        }

        public int DisplayOrder { get; }

        public KnownExplorerType ExplorerType { get; }

        public string DisplayName { get; }

        public ExplorerControlContentType ContentType { get; }

        /// <summary>
        /// The interface the control is made by, or null to make the marked type itself.
        /// </summary>
        public Type ExplorerInterfaceType { get; }

        public bool AddItemToProject { get; set; }
    }
}
