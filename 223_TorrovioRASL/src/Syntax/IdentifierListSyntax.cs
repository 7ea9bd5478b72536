/*
 * Comma-separated identifier list built by appending. A comma and a space go before every
 * identifier except the first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class IdentifierListSyntax : SyntaxNode
    {
        /// <summary>
        /// Identifiers are filtered by type from the parts, so comma and space parts never appear
        /// here.
        /// </summary>
        public IEnumerable<IdentifierSyntax> Identifiers => this.SyntaxParts.Where(s => s is IdentifierSyntax).Cast<IdentifierSyntax>();

        public void AddIdentifier(string identifierName)
        {
            // Blank names throw ArgumentNullException rather than ArgumentException.
            if (string.IsNullOrWhiteSpace(identifierName))
            {
                throw new ArgumentNullException(nameof(identifierName));
            }

            this.AddIdentifier(new IdentifierSyntax(identifierName));
        }

        public void AddIdentifier(IdentifierSyntax identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            // Adding a then b gives the parts a, comma, space, b. The first add finds no earlier
            // identifier and adds no separator.
            IdentifierSyntax lastIdentifier = this.SyntaxParts.LastOrDefault(s => s is IdentifierSyntax) as IdentifierSyntax;
            if (lastIdentifier != null)
            {
                this.SyntaxParts.Add(new CommaToken());
                this.SyntaxParts.Add(TriviaFactory.Space);
            }

            this.SyntaxParts.Add(identifier);
        }
    }
}
