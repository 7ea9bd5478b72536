/*
 * Splits a pipe-delimited list of key=value entries into a dictionary. A pipe that belongs inside
 * an entry is written as '&' just before the delimiter. Any value wrapped as $[...] whose inner
 * text is Base64 is decrypted. The service keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using RaltaRix.Serialization;
using RaltaRix.Utils;

namespace RaltaRix.Automation.Services
{
    [Service( typeof( IPropertyValueDecryptorService ), ServiceType.Singleton, SupportedContainers.Application | SupportedContainers.Process )]
    public class PropertyValueDecryptorService : IPropertyValueDecryptorService
    {
        private const string PIPE_IDENTIFIER = "&";

        public Dictionary<string, string> DecryptPropertyValue(string encryptedValue)
        {
            // Both null and empty input throw ArgumentNullException, so an empty list never yields
            // an empty dictionary.
            if( string.IsNullOrEmpty( encryptedValue ) )
                throw new ArgumentNullException( "encryptedValue" );

            Dictionary<string, string> values = new Dictionary<string, string>();

            // Collects rows until one does not end with '&'; only then is the joined text handled
            // as one complete entry.
            string propertyValue = string.Empty;
            string[] rows = encryptedValue.Split( "|".ToCharArray() );
            foreach( string row in rows )
            {
                // For example, "a=1&|2|b=3" splits into "a=1&", "2" and "b=3". The first row
                // becomes "a=1|", the second completes it as "a=1|2", and the third stands alone,
                // giving a="1|2" and b="3".
                if( row.EndsWith( PIPE_IDENTIFIER ) )
                {
                    propertyValue += row.Substring( 0, row.Length - 1 ) + "|";
                }
                else
                {
                    propertyValue += row;
                    // Only the first '=' separates key from value, so a value may itself contain
                    // '='. A complete entry with no '=' is dropped.
                    int position = propertyValue.IndexOf( "=" );
                    if( position != -1 )
                    {
                        string key = propertyValue.Substring( 0, position );
                        string value = propertyValue.Substring( position + 1 );

                        // CSP support: decrypt properties that have the standard encrypted value
                        // prefix and signature (beginning and ending $[..]) so that any inner-values
                        // are decrypted.
                        if (value.Length > 3 && value[0] == '$' && value[1] == '[' && value[value.Length -1] == ']')
                        {
                            // Drops the two-character "$[" prefix and the closing ']'. For
                            // example, "$[abcd]" (length 7) gives Substring(2, 4) = "abcd".
                            string innerValue = value.Substring(2, value.Length - 3);

                            // test for and only decrypt if an inner value has been previously encrypted
                            try
                            {
                                // The Base64 parse is only a test. If it fails, or the decryption
                                // throws, the exception skips the assignment and the value keeps
                                // its $[...] form.
                                Convert.FromBase64String(innerValue);

                                innerValue = Encryptor.Decrypt(innerValue, "ENCRYPTION_KEY_PLACEHOLDER", EncryptionMethod.Simple);

                                value = innerValue;
                            }
                            catch
                            {
                            }
                        }

                        // Assigning through the indexer means a repeated key keeps its last value
                        // instead of throwing.
                        values[ key ] = value;
                    }
                    // Cleared after every complete row, whether or not it held '=', so the next
                    // entry starts empty.
                    propertyValue = string.Empty;
                }
            }

            return values;
        }
    }
}
