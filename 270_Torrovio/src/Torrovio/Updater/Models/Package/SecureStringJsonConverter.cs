using Newtonsoft.Json;

using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Torrovio.Updater.Models.Package
{
    internal class SecureStringJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteValue(string.Empty);
            }
            else
            {
                var securePassword = (SecureString)value;

                var pw = this.ToString(securePassword);

                writer.WriteValue(pw);
            }
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            var pw = (string)reader.Value!;

            if (string.IsNullOrEmpty(pw))
            {
                return null;
            }
            else
            {
                return ToSecureString(pw);
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(string));
        }

        private string ToString(SecureString value)
        {
            var ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(ptr)!;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        private SecureString ToSecureString(string value)
        {
            var secureString = new SecureString();

            foreach (var c in value) secureString.AppendChar(c);

            return secureString;
        }
    }
}
