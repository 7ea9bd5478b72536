/*
 * Marks a name-only reference as a file reference, adding no behavior.
 */
namespace RaltaRix.TypeManagement
{

    public class FileReferenceItem : ReferenceItem, IFileReference
    {
        public FileReferenceItem(string name) : base(name) { }
    }
}
