using System;
using System.Data;

namespace RaltaRix.Controls.Data
{
	/// <summary>
	/// Maps the <see cref="DbType"/> of a database parameter to the .NET type of its value.
	/// </summary>
	public static class DbTypeMapper
	{
		public static Type ToNetType(DbType dbType)
		{
			switch (dbType)
			{
				case DbType.AnsiString:
				case DbType.AnsiStringFixedLength:
				case DbType.String:
				case DbType.StringFixedLength:
				case DbType.Xml:
					return typeof(string);
				case DbType.Binary:
					return typeof(byte[]);
				case DbType.Boolean:
					return typeof(bool);
				case DbType.Byte:
					return typeof(byte);
				case DbType.SByte:
					return typeof(sbyte);
				case DbType.Currency:
				case DbType.Decimal:
				case DbType.VarNumeric:
					return typeof(decimal);
				case DbType.Date:
				case DbType.DateTime:
				case DbType.DateTime2:
					return typeof(DateTime);
				case DbType.DateTimeOffset:
					return typeof(DateTimeOffset);
				case DbType.Time:
					return typeof(TimeSpan);
				case DbType.Double:
					return typeof(double);
				case DbType.Single:
					return typeof(float);
				case DbType.Guid:
					return typeof(Guid);
				case DbType.Int16:
					return typeof(short);
				case DbType.Int32:
					return typeof(int);
				case DbType.Int64:
					return typeof(long);
				case DbType.UInt16:
					return typeof(ushort);
				case DbType.UInt32:
					return typeof(uint);
				case DbType.UInt64:
					return typeof(ulong);
				default:
					return typeof(object);
			}
		}
	}
}
