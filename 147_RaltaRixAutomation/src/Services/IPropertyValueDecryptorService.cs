/*
 * Declares decrypting an encrypted property value into string key-value pairs.
 */
#region
using System.Collections.Generic;
#endregion
namespace RaltaRix.Automation.Services;

public interface IPropertyValueDecryptorService
{
	Dictionary<string, string> DecryptPropertyValue(string encryptedValue);
}
