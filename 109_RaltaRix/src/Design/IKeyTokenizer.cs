/*
 * Contract for splitting key text into string tokens and validating that text against a key
 * provider.
 */
#region Using directives

using VeracodeAttributes;

#endregion


namespace RaltaRix.Design
{
    #region IKeyTokenizer

    /// <summary>
    /// The keyProvider argument is typed object in both methods. Implementers must cast it
    /// themselves and decide how to handle a provider of an unexpected type.
    /// </summary>
    public interface IKeyTokenizer
    {
        /// <summary>
        /// Verifies that the provided keyText is valid when paired with
        /// the provided keyProvider.  If invalid, a message provided describing
        /// the reason.  You should call GetTokens first in order to give you a
        /// chance to populate your instance with any parameter information if needed
        /// for validation.
        /// </summary>
        /// <param name="keyText"></param>
        /// <param name="keyProvider"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool Validate( string keyText, object keyProvider, out string errorMessage );
        /// <summary>
        /// Responsible for parsing the value of the provided keyText and returning
        /// an array of tokens representing the parsed result.
        /// </summary>
        /// <param name="keyText"></param>
        /// <param name="keyProvider"></param>
        /// <returns></returns>
        string[] GetTokens( string keyText, object keyProvider );
    }

    #endregion
}
