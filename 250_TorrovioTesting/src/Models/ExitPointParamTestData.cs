using Torrovio.Design.Models;

namespace Torrovio.Testing.Models
{
    /// <summary>
    /// The field an outcome condition checks the exit point the automation left by
    /// (the run results and the result validator know it by this name).
    /// </summary>
    public class ExitPointParamTestData : ParamTestData
    {
        public ExitPointParamTestData()
        {
            Name = "Exit point";
            AliasName = Name;
            Type = typeof(string);
            TypeName = Type.FullName;
        }
    }
}
