/*
 * Checks a proposed match state name in a fixed order and returns the first failure's message. A
 * blank name fails first, then any character that is not a letter or digit, then a name already in
 * matchStates, compared with EqualsIgnoreCase. A null matchStates skips the uniqueness check, and
 * success sets errorMessage to empty.
 */
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services
{
    /// <inheritdoc cref="IMatchStateNameValidationService"/>
    [Service(typeof(IMatchStateNameValidationService))]
    public class MatchStateNameValidationService : IMatchStateNameValidationService
    {
        private const string INVALID_CHARACTERS = "Invalid characters. Only alphanumeric characters are allowed.";
        private const string INVALID_NAME = "Name must be unique";
        private const string EMPTY_NAME = "Name cannot be empty";

        /// <inheritdoc />
        public bool Validate(string proposedName, IEnumerable<string> matchStates, out string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(proposedName))
            {
                errorMessage = EMPTY_NAME;
                return false;
            }

            // char.IsLetterOrDigit accepts Unicode letters and digits, so "Étape2" passes while
            // "Step 2" fails on its space. A name of only spaces was already caught as empty.
            if (!proposedName.All(char.IsLetterOrDigit))
            {
                errorMessage = INVALID_CHARACTERS;
                return false;
            }
            
            if (matchStates != null)
            {
                bool hasMatch = matchStates.Any(k => k.EqualsIgnoreCase(proposedName));

                if (hasMatch)
                {
                    errorMessage = INVALID_NAME;
                    return false;
                }
            }

            errorMessage = string.Empty;
            return true;
        }
    }
}
