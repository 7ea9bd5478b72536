namespace Torrovio.RaltaRix.Query
{
    /// <summary>
    /// Marker interface for a script method that is a LINQ query or ordering method.
    /// </summary>
    public interface ILinqMethodInfo : IScriptMethodInfo
    {
    }
}
