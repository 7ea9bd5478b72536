using System;
using Torrovio.Design.Models;

namespace Torrovio.Testing.Models
{
    /// <summary>
    /// The field an outcome condition checks the exception the automation threw by
    /// (the run results and the result validator know it by this name).
    /// </summary>
    public class ExceptionParamTestData : ParamTestData
    {
        public ExceptionParamTestData()
        {
            Name = "Automation exception";
            AliasName = Name;
            Type = typeof(Exception);
            TypeName = Type.FullName;
        }
    }
}
