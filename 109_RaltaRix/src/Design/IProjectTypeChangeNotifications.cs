/*
 * Events for changed or removed assembly types and for deleted or refreshed project assemblies,
 * with the delegate used by the last two.
 */
namespace RaltaRix.Design
{
    public interface IProjectTypeChangeNotifications
    {
        event AssemblyTypesModifedDelegate AssemblyTypesModifed;
        event AssemblyTypesModifedDelegate AssemblyTypesRemoved;
        event ProjectAssemblyModifedDelegate ProjectAssemblyDeleted;
        event ProjectAssemblyModifedDelegate ProjectAssemblyRefreshed;
    }

    public delegate void ProjectAssemblyModifedDelegate(object sender, ProjectAssemblyModifedEventArgs args);
}
