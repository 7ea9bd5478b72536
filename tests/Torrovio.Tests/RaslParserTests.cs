using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using Moq;
using RaltaRix.TypeManagement;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Services;
using Torrovio.RASL;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;
using Torrovio.Shared.DependencyInjection;
using Xunit;

namespace Torrovio.Tests
{
    public class RaslParserTests
    {
        // the parser's services as a runtime container loads them from the library: the RASL parser's namespaces and the
        // service discovery its syntax factory finds the syntax creators by; the host hands in the type resolution
        private class ParserTypes : IReflectionOnlyAssembly
        {
            private readonly Type[] mTypes = Loadable(typeof(Parser).Assembly)
                .Where(t => t.Namespace != null && t.Namespace.StartsWith("Torrovio.RASL.Parser"))
                .Concat(new[] { typeof(ServiceDiscovery) }).ToArray();
            // Mono has no WPF: the library's WPF types do not load there
            private static IEnumerable<Type> Loadable(Assembly assembly)
            {
                try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            }

            public string FullName => typeof(Parser).Assembly.FullName;
            public AssemblyName GetName() => typeof(Parser).Assembly.GetName();
            public IEnumerable<IReflectionOnlyType> GetTypes() => mTypes.Select(t => new TypeView(this, t));
            public IEnumerable<IReflectionOnlyType> GetTypesWithAttribute<T>() => GetTypes().Where(t => t.HasAttribute<T>());
            public bool HasAttribute<T>() => true;
        }

        private static IParser CreateParser()
        {
            var container = new DIContainer();
            var loader = new BootstrapServiceLoader().LoadBootstrapServices(container);
            container.AddSingleton<ITypeResolutionService>(() => new TypeResolutionService(container));
            container.AddSingleton(() => new Mock<ILegacyStartupInitialization>().Object);
            var library = container.GetInstance<IServiceLibraryCreator>().CreateLibraryForAssembly(new ParserTypes());
            loader.LoadContainerServices(container, library, SupportedContainers.Runtime);
            return container.GetInstance<IParser>();
        }

        // the statements of a body or of the automation: its nodes, without braces, separators and trivia
        private static string[] Kinds(SyntaxNode node) =>
            node.SyntaxParts.Where(s => s is SyntaxNode || s is TryKeywordSyntax).Select(s => s.GetType().Name.Replace("Syntax", "")).ToArray();

        [Fact]
        public void AScriptIsParsedIntoItsSyntaxTree()
        {
            var tree = CreateParser().Parse(@"include Helpers;
include Common;
globals
{
    Total = 0;
}
entryPoint Main(String Input, out Int32 Result)
{
    locals
    {
        Count = 0;
    }
    /* count */
    Count = 5;
    if (Count == 5)
    {
        Log(""five"");
    }
    else
    {
        Log(""other"");
    }
    if (Input != ""x"")
    {
        Log(Input);
    }
    whileLoop()
    {
        Count = Count;
    }
    forLoop(1, 10)
    {
        Log(""step"");
    }
    listLoop(Items)
    {
        Log(""item"");
    }
    switch(Count)
    {
        case One:
        {
            goto Finish;
        }
        default:
        {
            Result = _;
        }
    }
    try;
    new Form Window();
    catch
    {
        on(TimeoutException)
        {
            Log(""late"");
        }
    }
    Total = Add(1, 2);
    @Finish;
    exitPoint Done;
}
label Finish()
{
    exitPoint Failed;
}
on(Button.Click)
{
    Log(""clicked"");
}
todo Later()
[
    Description = ""write this""
];
");

            Assert.Equal(new[] { "Include", "Include", "Globals", "EntryPoint", "Label", "EventHandler", "ToDo" }, Kinds(tree));
            var main = tree.SyntaxParts.OfType<EntryPointSyntax>().Single();
            Assert.Equal("Main", main.Identifier.Value);
            Assert.Equal(2, main.ParameterList.SyntaxParts.OfType<ParameterDeclarationSyntax>().Count());
            Assert.Equal(new[] { "Locals", "CommentBlock", "Assignment", "If", "If", "WhileLoop", "ForLoop", "ListLoop", "Switch",
                "TryKeyword", "New", "Catch", "Assignment", "GotoLabel", "ExitPoint" }, Kinds(main.Body));

            // an if and its else are one statement; the comparison is the operator written
            var ifs = main.Body.SyntaxParts.OfType<IfSyntax>().ToArray();
            Assert.IsType<EqualsToken>(ifs[0].ComparisonToken);
            Assert.Equal(@"Log(""other"");", ifs[0].ElseBody.SyntaxParts.OfType<MethodInvokeSyntax>().Single().ToString());
            Assert.IsType<NotEqualsToken>(ifs[1].ComparisonToken);
            Assert.Null(ifs[1].ElseBody);

            // a method call on the right of an assignment, a case and a default in the switch
            var sum = main.Body.SyntaxParts.OfType<AssignmentSyntax>().Last();
            Assert.Equal("Add", Assert.IsType<MethodInvokeSyntax>(sum.Right).Identifier.Value);
            Assert.Equal(new[] { "Case", "DefaultCase" }, Kinds(main.Body.SyntaxParts.OfType<SwitchSyntax>().Single().SyntaxParts.OfType<BodySyntax>().Single()));
        }

        [Fact]
        public void UnbalancedBracesAreSyntaxErrorsAtTheirPosition()
        {
            var parser = CreateParser();
            var unclosed = "entryPoint Main()\n{\n    whileLoop()\n    {\n        Log(\"x\");\n}\n";
            var error = Assert.Throws<SyntaxException>(() => parser.Parse(unclosed));
            Assert.StartsWith("Unexpected end of file", error.Message);
            Assert.Equal(unclosed.Length - 1, error.Index);
            // asked not to throw, the parser logs the error and gives no tree
            Assert.Null(parser.Parse(unclosed, false));

            var stray = "Count = 1;\n}\n";
            error = Assert.Throws<SyntaxException>(() => parser.Parse(stray));
            Assert.StartsWith("Closing token with no matching open token", error.Message);
            Assert.Equal(stray.IndexOf('}'), error.Index);

            Assert.Null(parser.Parse(""));
        }

        [Fact]
        public void AStatementNoCreatorTakesBecomesATodoCalledInItsPlace()
        {
            // an if without a comparison, and a label (a top-level function) inside a body
            var tree = CreateParser().Parse(@"entryPoint Main()
{
    if (Count)
    {
        Log(""no comparison"");
    }
    label Inner()
    {
    }
    Log(""still parsed"");
}
");

            var main = tree.SyntaxParts.OfType<EntryPointSyntax>().Single();
            var calls = main.Body.SyntaxParts.OfType<MethodInvokeSyntax>().Select(m => m.Identifier.Value).ToArray();
            Assert.Equal(new[] { "InvalidSyntax", "InvalidSyntax2", "Log" }, calls);

            // the TODOs come after the automation's own statements, each holding the text it stands for
            var todos = tree.SyntaxParts.OfType<ToDoSyntax>().ToArray();
            Assert.Equal(new[] { "InvalidSyntax", "InvalidSyntax2" }, todos.Select(t => t.Identifier.Value));
            var description = todos[0].Initializer.Assignments.Single();
            Assert.Equal("Description", description.Left.ToString());
            Assert.StartsWith("\"if (Count)", description.Right.ToString());
            Assert.StartsWith("\"label Inner()", todos[1].Initializer.Assignments.Single().Right.ToString());
        }

        [Fact]
        public void AnEllipsisInALineCommentStaysInTheCommentAndTakesNoOtherToken()
        {
            // the designer's tokenizer: a comment first in the file, and one after a statement
            const string text = "// see...more\nCount = 1; // wait...done\n";
            Assert.Equal(text, string.Concat(new Tokenizer().Tokenize(text).Select(t => t.Value)));
        }
    }
}
