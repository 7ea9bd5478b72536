/*
 * Wraps an existing type descriptor and changes only its property list: the property named Value
 * is replaced by an OracleParameterValuePropertyDescriptor, and all other properties keep their
 * place unchanged.
 */
using System;
using System.ComponentModel;
using Oracle.ManagedDataAccess.Client;
using RaltaRix.Diagnostics;

namespace RaltaRix.Controls.Data
{
	/// <summary>
	/// Custom TypeDescriptor that wraps the Value property of OracleParameter for co-designer editing
	/// </summary>
	internal class OracleParameterTypeDescriptor : CustomTypeDescriptor
	{
		public OracleParameterTypeDescriptor(ICustomTypeDescriptor parent) : base(parent)
		{
		}

		/// <summary>
		/// Implementation of GetProperties to wrap the custom PropertyDescriptor around the information for the OracleParameter Value property
		/// </summary>
		/// <returns>PropertyDescriptorCollection</returns>
		public override PropertyDescriptorCollection GetProperties()
		{
			// Both overloads go through ModifyProperties, so filtered and unfiltered lookups both
			// see the wrapped Value.
			return ModifyProperties(base.GetProperties());
		}

		public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			return ModifyProperties(base.GetProperties(attributes));
		}

		private PropertyDescriptorCollection ModifyProperties(PropertyDescriptorCollection properties)
		{
			// The array is sized to the input, so each descriptor keeps its original index and
			// order.
			PropertyDescriptor[] newProperties = new PropertyDescriptor[properties.Count];
			for (int i = 0; i < properties.Count; i++)
			{
				PropertyDescriptor originalDesc = properties[i];
				if (originalDesc.Name == "Value")
				{
					newProperties[i] = new OracleParameterValuePropertyDescriptor(originalDesc);
					// The flag is static, so the trace is written once per process rather than on
					// every property lookup.
					if (!sLoggedOnce)
					{
						sLoggedOnce = true;
						Diagnostic.TraceInfo(TraceCategory.RUNTIME, "OracleParameter Value PropertyDescriptor wrapped in OracleParameterValuePropertyDescriptor.");
					}

				}
				else
				{
					newProperties[i] = originalDesc;
				}
			}
			// A new collection is built on each call; the collection returned by the parent
			// descriptor is not modified.
			return new PropertyDescriptorCollection(newProperties);
		}

		private static bool sLoggedOnce = false;
	}
}
