/*
 * Holds one interrogated property (its type name, value, display name and whether it has children)
 * as deserialised by HtmlUtilities.ParseInspectionResults. The parameterless constructor sets
 * empty strings and false, so fields absent from the JSON keep those defaults.
 */
using System;
using RaltaRix.Virtual;

namespace RaltaRix.Adapters.Web.WebBase
{
    public class InspectionResult
    {
        #region Constructor

        public InspectionResult(string datatype, string name, string currentValue, bool hasChildren)
        {
            Type = datatype;
            Name = name;
            Value = currentValue;
            HasChildren = hasChildren;
        }

        public InspectionResult()
        {
            Type = "";
            Name = "";
            Value = "";
            HasChildren = false;
        }


        #endregion

        #region Public Properties

        public string Type { get; set; }

        public string Value { get; set; }

        public string Name { get; set; }

        public bool HasChildren { get; set; }

        #endregion
    }
}
