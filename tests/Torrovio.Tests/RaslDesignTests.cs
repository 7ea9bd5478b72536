using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using Moq;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement;
using Torrovio.Core.Shared;
using Torrovio.Core.Services;
using Torrovio.RASL;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    public class RaslDesignTests : IDisposable
    {
        // the RASL parser's services as a runtime container loads them from the library (as RaslParserTests do)
        private class ParserTypes : IReflectionOnlyAssembly
        {
            private readonly Type[] mTypes = Loadable(typeof(Parser).Assembly)
                .Where(t => t.Namespace != null && t.Namespace.StartsWith("Torrovio.RASL.Parser"))
                .Concat(new[] { typeof(ServiceDiscovery) }).ToArray();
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

        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "RaslDesignTests" + Guid.NewGuid().ToString("N"));
        private readonly DIContainer mContainer = new DIContainer();
        private readonly AutomationSyntaxLoader mLoader;

        public RaslDesignTests()
        {
            Directory.CreateDirectory(mFolder);
            var loader = new BootstrapServiceLoader().LoadBootstrapServices(mContainer);
            mContainer.AddSingleton<ITypeResolutionService>(() => new TypeResolutionService(mContainer));
            mContainer.AddSingleton(() => new Mock<ILegacyStartupInitialization>().Object);
            var library = mContainer.GetInstance<IServiceLibraryCreator>().CreateLibraryForAssembly(new ParserTypes());
            loader.LoadContainerServices(mContainer, library, SupportedContainers.Runtime);
            mLoader = new AutomationSyntaxLoader(new FileService(new Mock<ILogger>().Object), mContainer.GetInstance<IParser>());
        }

        public void Dispose() => Directory.Delete(mFolder, true);

        [Fact]
        public void TheRaslBesideAnAutomationIsLoadedAndWrittenBackAsItStood()
        {
            // as the formatter writes it: a blank line after the includes, tabs
            const string rasl = "include Helpers;\n\nentryPoint Main()\n{\n\tCount = 5;\n\tLog(\"five\");\n}\n";
            File.WriteAllText(Path.Combine(mFolder, "Main.rasl"), rasl);

            // the designer hands in the automation's own file: its .rasl beside it is read
            AutomationSyntax syntax = mLoader.LoadSyntax(Path.Combine(mFolder, "Main.xml"));

            var main = syntax.SyntaxParts.OfType<EntryPointSyntax>().Single();
            Assert.Single(syntax.SyntaxParts.OfType<IncludeSyntax>());
            Assert.Single(main.Body.SyntaxParts.OfType<AssignmentSyntax>());
            Assert.Equal("Log", main.Body.SyntaxParts.OfType<MethodInvokeSyntax>().Single().Identifier.Value);

            // written back as the code serializer writes it: formatted, then its source
            mContainer.GetInstance<ISyntaxFormatter>().Format(syntax);
            Assert.Equal(rasl, mContainer.GetInstance<ISourceGenerator>().GetSource(syntax));
        }

        [Fact]
        public void AMissingOrBrokenRaslIsNoSyntaxOrAnErrorAsTheCallerAsks()
        {
            Assert.Null(mLoader.LoadSyntax(Path.Combine(mFolder, "None.xml")));

            File.WriteAllText(Path.Combine(mFolder, "Broken.rasl"), "entryPoint Main()\n{\n    Count = 1;\n");
            string broken = Path.Combine(mFolder, "Broken.xml");
            Assert.StartsWith("Unexpected end of file", Assert.Throws<SyntaxException>(() => mLoader.LoadSyntax(broken)).Message);
            Assert.Null(mLoader.LoadSyntax(broken, throwOnError: false));

            Assert.Throws<ArgumentNullException>(() => mLoader.LoadSyntax(""));
        }

        [Fact]
        public void AnAutomationWhoseIncludeIsGoneIsNotLoadedButNamesIt()
        {
            File.WriteAllText(Path.Combine(mFolder, "Main.rasl"), "include Helpers;\n\nentryPoint Main()\n{\n}\n");
            var main = new FileInformation(Path.Combine(mFolder, "Main.xml"), "id-main", DesignerType.Automation);
            var workspace = Mock.Of<IWorkspaceIndexService>(w => w.GetFileById("id-main") == main && w.GetAllFiles() == new[] { main });
            var creator = new Mock<IComponentCreator>();

            bool loaded = new AutomationLoader(Mock.Of<ILogger>(), workspace, mLoader).LoadAutomation("id-main", creator.Object, out var component, out string error);

            Assert.False(loaded);
            Assert.Null(component);
            Assert.Contains("'Helpers'", error);
            creator.Verify(c => c.CreateComponent(It.IsAny<Type>()), Times.Never);
        }

        [Fact]
        public void ACallStandingFirstInItsBodyIsTakenOutOfIt()
        {
            var body = new BodySyntax(false);
            var call = new MethodInvokeSyntax("Log");
            body.Add(call);

            Assert.Same(call, new MethodReferenceResolutionService().RetrieveAndRemoveSyntax(call));
            Assert.Empty(body.SyntaxParts);
        }
    }
}
