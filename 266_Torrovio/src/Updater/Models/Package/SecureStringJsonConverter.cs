/*
 * Converts a SecureString to and from a plain JSON string. Writing copies the secret into an
 * unmanaged Unicode buffer, reads it back as a managed string and zeroes the buffer. Reading
 * appends each character to a new SecureString. A null value writes an empty string, and an empty
 * or null token reads back as null.
 */
using System.Runtime.InteropServices;
using System.Security;
using Newtonsoft.Json;

namespace Torrovio.Updater.Models.Package;

internal class SecureStringJsonConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteValue(string.Empty);
            return;
        }

        SecureString secure = (SecureString)value;
        writer.WriteValue(ToString(secure));
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // Expects a string or null token; the cast fails on other token kinds.
        string? value = (string?)reader.Value;
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        return ToSecureString(value);
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(string);
    }

    private string ToString(SecureString value)
    {
        IntPtr valuePtr = IntPtr.Zero;
        try
        {
            valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
            return Marshal.PtrToStringUni(valuePtr)!;
        }
        finally
        {
            // Runs even when reading the buffer throws, so the unmanaged copy does not outlive the
            // call.
            Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
        }
    }

    private SecureString ToSecureString(string value)
    {
        SecureString securePassword = new();
        foreach (char c in value)
        {
            securePassword.AppendChar(c);
        }
        return securePassword;
    }
}
