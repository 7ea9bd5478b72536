namespace Torrovio.Container.Design.Models
{
    /// <summary>
    /// One parameter (or the result) of a scoped automation's entry point, as its interface tab shows it.
    /// </summary>
    public class MethodParameterModel
    {
        public string ParameterName { get; set; }

        public string ParameterType { get; set; }

        public bool IsIn { get; set; }
    }
}
