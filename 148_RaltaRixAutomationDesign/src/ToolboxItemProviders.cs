/*
 * Lists the three toolbox item providers: object inspector, object explorer and toolbox.
 */
namespace RaltaRix.Automation.Design
{
    public enum ToolboxItemProviders
    {
        ObjectInspector, ObjectExplorer, Toolbox
    }
}
