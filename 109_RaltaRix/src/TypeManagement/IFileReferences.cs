namespace RaltaRix.TypeManagement
{
    ///<summary>
    ///A file referenced by a project or design component (copied beside it or used by its build).
    ///</summary>
    public interface IFileReference : IReference
    {
    }

    ///<summary>
    ///The file references of a project or design component.
    ///</summary>
    public interface IFileReferences : IReferences<IFileReference>
    {
    }
}
