/*
 * Models a wait block as a syntax node whose parts run keyword, space, parameter list, newline,
 * body; the shorter constructors chain down with nulls, which become empty nodes.
 */
using System.Collections.Generic;
using System.Linq;
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class BaseWaitSyntax : BaseBlockSyntax, IBodyContainer
    {
        public BaseWaitSyntax(Keyword keyword) 
            : this(keyword, null)
        { 
        }

        public BaseWaitSyntax(Keyword keyword, ParameterListSyntax parameterList) 
            : this(keyword, parameterList, null)
        {
        }

        public BaseWaitSyntax(Keyword keyword, ParameterListSyntax parameterList, BodySyntax bodySyntax)
        {
            Keyword = new KeywordSyntax(keyword);
            ParameterList = parameterList ?? new ParameterListSyntax();
            // Null arguments become empty nodes, so ParameterList and Body are never null and
            // EventHandlers can read Body.SyntaxParts directly.
            Body = bodySyntax ?? new BodySyntax();
            
            SyntaxParts.Add(Keyword);
            SyntaxParts.AddSpace();
            SyntaxParts.Add(ParameterList);
            SyntaxParts.AddNewLine();
            SyntaxParts.Add(Body);
        }

        public KeywordSyntax Keyword {get;}
        public ParameterListSyntax ParameterList {get;}
        /// <summary>
        /// Yields null when no InitializerSyntax sits among this node's direct parts.
        /// </summary>
        public InitializerSyntax Initializer => SyntaxParts.OfType<InitializerSyntax>().FirstOrDefault();
        public BodySyntax Body { get;}
        /// <summary>
        /// Reads the body's parts on each call, so handlers added to Body later are included.
        /// </summary>
        public IEnumerable<EventHandlerSyntax> EventHandlers => Body.SyntaxParts.OfType<EventHandlerSyntax>();
    }
}
