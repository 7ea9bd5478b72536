/*
 * Specializes the generic reference collection so that it builds FileReferenceItem objects and
 * serializes each reference under a "File" element instead of the base tag.
 */
using System;

namespace RaltaRix.TypeManagement
{

    public class FileReferenceCollection : ReferenceCollection<IFileReference>, IFileReferences
    {
        private const string FILE_REFERENCE_TAG_NAME = "File";

        public FileReferenceCollection() { }

        public FileReferenceCollection(IServiceProvider serviceProvider) : base(serviceProvider) { }

        /// <summary>
        /// Only the name is used, so the service provider passed during deserialization is ignored.
        /// </summary>
        protected override IFileReference CreateReference(string name, IServiceProvider serviceProvider)
        {
            return new FileReferenceItem(name);
        }

        protected override string XmlTagName
        {
            get { return FILE_REFERENCE_TAG_NAME; }
        }
    }
}
