using System;
using System.ComponentModel;
using System.Data.Common;
using RaltaRix.Controls.Design.Data;

namespace RaltaRix.Controls.Design
{
	/// <summary>
	/// Edits a SQL Server connection string in the data links dialog of <see cref="ConnectionStringEditor"/>; the OLE DB
	/// provider the dialog adds is dropped, as the SQL Server client takes none.
	/// </summary>
	public class SqlConnectionStringEditor : ConnectionStringEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			string connectionString = base.EditValue(context, provider, value) as string;
			if (string.IsNullOrEmpty(connectionString))
				return connectionString;

			DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			builder.Remove("Provider");
			return builder.ConnectionString;
		}
	}
}
