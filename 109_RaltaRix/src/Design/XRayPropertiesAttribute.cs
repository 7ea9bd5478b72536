using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Attribute that only stores the name of the property holding the xray master names list, as
	/// passed to its constructor.
	/// </summary>
	public class XrayPropertiesAttribute : Attribute
    {
        /// <summary>
        /// The xray master list names for properties
        /// </summary>
        public string XrayMasterNamesListPropertyName { get; }

        public XrayPropertiesAttribute(string xrayMasterNamesListPropertyName)
	    {
		    this.XrayMasterNamesListPropertyName = xrayMasterNamesListPropertyName;
	    }
	}
}
