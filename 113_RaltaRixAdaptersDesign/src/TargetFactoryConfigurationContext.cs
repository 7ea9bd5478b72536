#region Usings

using System;
using System.Xml;
using System.Xml.Xsl;
using System.Globalization;

using RaltaRix.Diagnostics;


#endregion

namespace RaltaRix.Adapters.Design
{
    #region TargetFactoryConfigurationContext

    /// <summary>
    /// TargetFactoryConfigurationContext implements XsltContext
    /// to extend XQuery with custom XQuery Functions. 
    /// </summary>
    public class TargetFactoryConfigurationContext : XsltContext
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public TargetFactoryConfigurationContext()
            : base()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nt">The name table for the XtlsContext.</param>
        public TargetFactoryConfigurationContext(NameTable nt)
            : base(nt)
        {
        }

        #endregion

        /// <summary>
        /// Returns with no comparison between this document and the other.
        /// </summary>
        /// <param name="baseUri">The baseUri of the document.</param>
        /// <param name="nextbaseUri">The baseUri of the other document.</param>
        /// <returns>0</returns>
        public override int CompareDocument(string? baseUri, string? nextbaseUri)
        {
            // Every pair of documents compares as equal, so no document-order distinction is made
            // between sources.
            return 0;
        }

        /// <summary>
        /// Returns true.
        /// </summary>
        /// <param name="node">
        /// The XPathNavigator node in the selected node-sweep.
        /// </param>
        /// <returns>
        /// True if it is desirable for the processor to preserver the whitespace
        /// or false otherwise.  
        /// </returns>
        public override bool PreserveWhitespace(System.Xml.XPath.XPathNavigator? node)
        {
            // Whitespace-only nodes are kept for every node, together with Whitespace returning
            // true.
            return true;
        }

        /// <summary>
        /// Resolves a variable with the given prefix and name.
        /// </summary>
        /// <param name="prefix">The prefix for the XmlNamespace.</param>
        /// <param name="name">The name of the variable.</param>
        /// <returns>An object that represents the bound variable.</returns>
        public override IXsltContextVariable? ResolveVariable(string? prefix, string? name)
        {
            // No variables are defined, so returning null leaves every variable reference
            // unresolved.
            return null;
        }

        /// <summary>
        /// Resolves the function with the given prefix, name and argument types.
        /// </summary>
        /// <param name="prefix">The prefix for the XmlNamespace.</param>
        /// <param name="name">The name of the function.</param>
        /// <param name="args"></param>
        /// <returns>An object that represents the bound function.</returns>
        public override IXsltContextFunction? ResolveFunction(string? prefix, string? name, System.Xml.XPath.XPathResultType[] args)
        {
            // The prefix is compared as written in the expression, so callers must use exactly
            // raltarix: with three node-set arguments. Any other name or signature stays
            // unresolved.
            if (prefix == "raltarix"
                && name == "text-match"
                && args.Length == 3
                && args[0] == System.Xml.XPath.XPathResultType.Navigator
                && args[1] == System.Xml.XPath.XPathResultType.Navigator
                && args[2] == System.Xml.XPath.XPathResultType.Navigator)
            {
                return new TextMatchFunction();
            }

            return null;
        }

        /// <summary>
        /// Gets a value indicating whether whitespace nodes are checked.
        /// </summary>
        public override bool Whitespace
        {
            get
            {
                return true;
            }
        }

        #region TextMatchFunction

        /// <summary>
        /// TextMatchFunction is an implementation of IXsltContext
        /// function that supports an XPath text-match function 
        /// whose signature is the following:
        /// raltarix:text-match(mode, comparisonString, ruleString) == bool
        /// </summary>
        protected class TextMatchFunction : IXsltContextFunction
        {
            /// <summary>
            /// Gets the argument types for the text-match
            /// function.  Each are navigator types.
            /// </summary>
            public System.Xml.XPath.XPathResultType[] ArgTypes
            {
                get
                {
                    // A new array is returned on each call, so a caller cannot alter the declared
                    // types.
                    return new System.Xml.XPath.XPathResultType[]
                    {
                        System.Xml.XPath.XPathResultType.Navigator,
                        System.Xml.XPath.XPathResultType.Navigator,
                        System.Xml.XPath.XPathResultType.Navigator,
                    };
                }
            }

            /// <summary>
            /// Invokes the function.
            /// </summary>
            /// <param name="xsltContext">The xslt context.</param>
            /// <param name="args">
            /// The arguments::
            /// 1 - string: mode (see TextMatchmode),
            /// 2 - string: comparisonString
            /// 3 - string: target
            /// </param>
            /// <param name="docContext">
            /// The document context navigator.
            /// </param>
            /// <returns>
            /// The result of the navigation.
            /// </returns>
            public object Invoke(
                XsltContext? xsltContext,
                object[] args,
                System.Xml.XPath.XPathNavigator? docContext)
            {
                if (args == null || args.Length != 3)
                {
                    throw new ArgumentException("raltarix:text-match function requires three arguments.");
                }

                // An argument that is not a string is passed on as null. A null mode then falls
                // back to StringEquals.
                return IsMatch(args[0] as string, args[1] as string, args[2] as string);
            }

            /// <summary>
            /// Gets the maximum number of arguments supported by this function.
            /// </summary>
            public int Maxargs
            {
                get { return 3; }
            }

            /// <summary>
            /// Gets the minimum number of arguments supported by this function.
            /// </summary>
            public int Minargs
            {
                get { return 3; }
            }

            /// <summary>
            /// The return type of this function.
            /// </summary> 
            public System.Xml.XPath.XPathResultType ReturnType
            {
                get { return System.Xml.XPath.XPathResultType.Boolean; }
            }

            /// <summary>
            /// Helper to calcluate match result.
            /// </summary>
            /// <param name="mode">The match mode as string.</param>
            /// <param name="text">The text to verify.</param>
            /// <param name="rule">The rule to check against.</param>
            /// <returns>True in case of a match otherwise false.</returns>
            protected static bool IsMatch(string? mode, string? text, string? rule)
            {
                try
                {
                    TextMatchMode m = TextMatchMode.Simple;
                    if (mode != null
                        && mode.Trim() != "")
                    {
                        // Parsed case-insensitively. Enum.Parse also accepts a numeric string,
                        // even one that names no defined member.
                        m = (TextMatchMode)Enum.Parse(typeof(TextMatchMode), mode!, true);
                    }

                    return TextMatchHelper.IsMatch(m, text, rule!, true, CultureInfo.InvariantCulture, true);
                }
                catch (Exception ex)
                {
                    // Any failure, such as an unknown mode, is published and reads as no match, so
                    // one bad entry cannot abort the whole query.
                    Diagnostic.PublishException(ex);

                    return false;
                }                
            }
        }

        #endregion
    }

    #endregion
}
