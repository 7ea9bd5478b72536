 /*
  * Declares one or more designers on a class (AllowMultiple is true), each identified by an id, a
  * file-type name and a KnownFileType, plus capability flags that the use site sets as named
  * arguments. The three-argument constructor describes an XML designer. The two-argument
  * constructor chains to it with KnownFileType.Miscellaneous and then marks the designer as
  * non-XML. The container, drag-and-drop, import, testing, deployment, unit-test and find-usages
  * flags have no logic of their own; they only carry the values given where the attribute is
  * applied.
  */
 using System;
using System.Diagnostics;

namespace Torrovio.Core
{
    /// <summary>
    /// DesignerViewAttribute is used to describe the available designers p ossible in a product. Each instance describes 
    /// a designer that can be triggered to view an XML file of a particular type.
    /// </summary>
    [DebuggerDisplay("{KnownFileType}")]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class DesignerViewAttribute : Attribute
    {
        /// <summary>
        /// Initializes an instance of DesignerViewAttribute for a container File Type
        /// </summary>
        /// <param name="designerId">A unique id given to the designer that maps to the calling dll.</param>
        /// <param name="fileType">The file type represented by this designer could for example be Component.</param>
        /// <param name="knownFileType">The known file type enum.</param>
        public DesignerViewAttribute(uint designerId, string fileType, KnownFileType knownFileType)
        {
            // IsNullOrWhiteSpace means "   " is rejected too, and the exception is
            // ArgumentNullException even for a non-null blank string.
            if (System.String.IsNullOrWhiteSpace(fileType))
                throw new ArgumentNullException("fileType");

            DesignerId = designerId;
            FileType = fileType;
            KnownFileType = knownFileType;
            // Every designer starts as XML here; the non-XML overload depends on this default and
            // then overwrites it.
            XmlDesignerFile = true;
        }

        /// <summary>
        /// Initializes an instance of DesignerViewAttribute for a non Xml designer. Only the file name will be passed to the designer and is
        /// registered with the Environment if the creation wizard case type specifies it.
        /// </summary>
        /// <param name="designerId">A unique id given to the designer that maps to the calling dll.</param>
        /// <param name="fileType">The file type.  Will be persisted in .cpx, for example 'Miscellaneous', or 'Rpa'</param>
        public DesignerViewAttribute(uint designerId, string fileType) : this(designerId, fileType, KnownFileType.Miscellaneous)
        {
            // This runs after the chained constructor has already set XmlDesignerFile to true, so
            // the final value for this overload is false; without this line, non-XML designers
            // would report themselves as XML.
            XmlDesignerFile = false;
        }

        /// <summary>
        /// Gets the id of the designer associated with the file type specified.
        /// </summary>
        public UInt32 DesignerId { get; private set; }

        /// <summary>
        /// Gets the file type associated with the designer.
        /// </summary>
        public string FileType { get; private set; }

        /// <summary>
        /// Gets the file type associated with the designer as a <see cref="KnownFileType"/> instance.
        /// </summary>
        public KnownFileType KnownFileType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the file is an XML file or not.
        /// </summary>
        public Boolean XmlDesignerFile { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the designer instance should support containers.
        /// </summary>
        public Boolean IsContainer { get; set; }

        /// <summary>
        /// Nested file types supported within Container
        /// </summary>
        public KnownFileType[] ContainerSupportedFileTypes { get; set; }

        /// <summary>
        /// Determines if the container (of multiple files) behaves like a folder (where new designer panes are opened to edit
        /// sub-files) or is selfcontained (such as PNA, Correspondence, etc)
        /// </summary>
        public Boolean ContainerBehavesAsFolder { get; set; }

        /// <summary>
        /// Do assets inside the container have a primary designer (e.g. views, actions)
        /// </summary>
        public Boolean ContainerSupportsAssets { get; set; }

        /// <summary>
        /// Defaults to DragAndDrop when the use site gives no value.
        /// </summary>
        public DragDropSupport DragDropSupport { get; set; } = DragDropSupport.DragAndDrop;

        public Boolean SupportsImport { get; set; }
        public Boolean SupportsTesting { get; set; }
        public Boolean SupportsDeployment { get; set; }
        /// <summary>
        /// Unlike SupportsImport, SupportsTesting and SupportsDeployment, which default to false,
        /// unit tests and find usages are on unless the use site turns them off with a named
        /// argument.
        /// </summary>
        public Boolean SupportsUnitTests { get; set; } = true;
        public Boolean SupportsFindUsages { get; set; } = true;
    }
}
