/*
 * For every OracleParameter type or instance, hands out an OracleParameterTypeDescriptor that
 * wraps whatever descriptor the previously registered provider returns.
 */
using System;
using System.ComponentModel;
using Oracle.ManagedDataAccess.Client;

namespace RaltaRix.Controls.Data
{
	/// <summary>
	/// A custom TypeDescriptionProvider to override properties of OracleParameter
	/// </summary>
	internal class OracleParameterTypeDescriptionProvider : TypeDescriptionProvider
	{
		public OracleParameterTypeDescriptionProvider() : base(mDefaultProvider)
		{
		}

		public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
		{
			ICustomTypeDescriptor baseDescriptor = base.GetTypeDescriptor(objectType, instance);
			return new OracleParameterTypeDescriptor(baseDescriptor);
		}
		/// <summary>
		/// Read when the class is first used, which happens while the Initializer builds the
		/// instance it passes to AddProvider. It therefore holds the earlier provider, and
		/// delegating to it does not loop back into this one.
		/// </summary>
		static TypeDescriptionProvider mDefaultProvider = TypeDescriptor.GetProvider(typeof(OracleParameter));
	}
}
