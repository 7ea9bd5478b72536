/*
 * Converts between a JSON string and a SecureString. Reading copies each character into a new
 * SecureString. Writing copies the secret out through unmanaged memory that is zeroed when it is
 * freed. Null and empty map to each other, so a missing password is written as "" and read back as
 * null.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Newtonsoft.Json;

namespace Torrovio.Updater.Models.Package
{

	/// <summary>
	/// Json converter to set properties of type SecureString.
	/// </summary>
	internal class SecureStringJsonConverter : JsonConverter
	{
		/// <inheritdoc />
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
			{
				writer.WriteValue(string.Empty);
				return;
			}

			SecureString secureString = (SecureString)value;
			writer.WriteValue(ToString(secureString));
		}

		/// <inheritdoc />
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			string strValue = (string)reader.Value;
			if (string.IsNullOrEmpty(strValue))
			{
				return null;
			}
			return ToSecureString(strValue);
		}

		/// <inheritdoc />
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(string);
		}
		#region private methods
		private string ToString(SecureString value)
		{
			IntPtr unmanagedString = IntPtr.Zero;
			try
			{
				// The plain text exists briefly in unmanaged memory; the finally block zeroes and
				// frees that memory even if copying into a managed string throws.
				unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(value);
				return Marshal.PtrToStringUni(unmanagedString);
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
			}
		}
		private SecureString ToSecureString(string value)
		{
			SecureString secure = new SecureString();
			foreach (char c in value)
			{
				secure.AppendChar(c);
			}
			return secure;
		}
		#endregion
	}
}
