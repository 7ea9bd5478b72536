/*
 * Builds a type-proxy declaration made of the keyword, the proxied type in angle brackets, a
 * space, the name and a parameter list. Before storing the proxied type, it rewrites generic type
 * names written with a backtick arity and square brackets into angle-bracket form.
 */
using System;
using System.Text.RegularExpressions;

namespace Torrovio.RASL.Syntax 
{ 
    public class TypeProxySyntax : SyntaxNode
    {

        public TypeProxySyntax(
            string name,
            string proxiedType) : this(new IdentifierSyntax(name), new IdentifierSyntax(proxiedType))
        { }

        public TypeProxySyntax(
            IdentifierSyntax nameIdentifier,
            IdentifierSyntax proxiedType)
            : this(nameIdentifier, proxiedType, null) { }

        public TypeProxySyntax(
            IdentifierSyntax nameIdentifier,
            IdentifierSyntax proxiedType,
            ParameterListSyntax parameterList)
        {
            TypeProxyKeyword = new KeywordSyntax(Parser.Keyword.TypeProxy);
            NameIdentifier = nameIdentifier ?? throw new ArgumentNullException(nameof(nameIdentifier));
            if (proxiedType == null) throw new ArgumentNullException(nameof(proxiedType));
            // ProxiedType is a new identifier holding the rewritten text, not the object that was
            // passed in.
            ProxiedType = new IdentifierSyntax(
                ProcessProxiedTypeValue(proxiedType.Value));
            // A null parameter list is replaced with an empty one, so ParameterList is never null.
            ParameterList = parameterList ?? new ParameterListSyntax();

            SyntaxParts.Add(TypeProxyKeyword);
            SyntaxParts.Add(new LessThanToken());
            SyntaxParts.Add(ProxiedType);
            SyntaxParts.Add(new GreaterThanToken());
            SyntaxParts.AddSpace();
            SyntaxParts.Add(NameIdentifier);
            SyntaxParts.Add(ParameterList);
        }

        public KeywordSyntax TypeProxyKeyword { get; }
        public IdentifierSyntax NameIdentifier { get; }
        public IdentifierSyntax ProxiedType { get; }
        public ParameterListSyntax ParameterList { get; }

        private string ProcessProxiedTypeValue(string value)
        {
            // Group 1 captures the bracketed type arguments, including any nested bracket groups.
            // For example, List`1[Int32] becomes List<Int32>.
            string genericTypeRegex = @"`\d+\[([^\[\]]+(\[.*?\])*)\]";
            string replacement = "<$1>";

            // A single pass can leave inner generics untouched inside the copied group.
            // Dictionary`2[String,List`1[Int32]] first becomes Dictionary<String,List`1[Int32]>,
            // and a second pass gives Dictionary<String,List<Int32>>. The loop stops once nothing
            // matches.
            while (Regex.IsMatch(value, genericTypeRegex))
            {
                value = Regex.Replace(value, genericTypeRegex, replacement);
            }

            return value;
        }

    }

}
