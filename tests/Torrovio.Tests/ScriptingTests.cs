using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Torrovio.Core.AssemblyServices;
using Torrovio.Scripting;
using Torrovio.Scripting.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.System.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// A script component's code compiled by the scripting's compilation service (Roslyn), its assembly loaded by
    /// the assembly loader, its class found by its script id and run; and a script with a mistake reported.
    /// </summary>
    public class ScriptingTests
    {
        private readonly DIContainer mContainer = new();

        public ScriptingTests()
        {
            mContainer.RegisterCoreServices();
        }

        private CompilationService NewCompilationService()
        {
            var logger = mContainer.GetInstance<ILogger>();
            return new CompilationService(logger, new FileService(logger), new InMemoryAssemblyRegistrationService(), null);
        }

        private static string[] References => new[] { typeof(object).Assembly.Location, typeof(ScriptIdAttribute).Assembly.Location };

        [Fact]
        public void ScriptCompiledLoadedFoundByIdAndRun()
        {
            const string code = @"
using System;
using Torrovio.Scripting;

[ScriptId(""Globals\\Greeter"")]
public class Greeter
{
    public string Greet(string name, int times)
    {
        var text = ""Hello "" + name;
        for (var i = 1; i < times; i++) text += ""!"";
        return text;
    }
}";
            var checksum = new ChecksumService().GenerateChecksum(code);
            var result = NewCompilationService().Emit(checksum, code, References, OptimizationLevel.Release, out _);

            Assert.True(result.Success, string.Join(Environment.NewLine, result.DiagnosticInfos.Select(d => d.Message)));
            var assembly = new AssemblyLoaderService(mContainer.GetInstance<ILogger>(), mContainer).LoadBytes(result.AssemblyData);
            var helper = new ScriptAssemblyHelper();
            var type = helper.GetScriptType("globals\\greeter", assembly);

            Assert.NotNull(type);
            Assert.True(helper.TryGetScriptIdForType(type, out var scriptId));
            Assert.Equal("Globals\\Greeter", scriptId);
            Assert.Equal("Hello Ada!!", type.GetMethod("Greet").Invoke(Activator.CreateInstance(type), new object[] { "Ada", 3 }));
            Assert.Null(helper.GetScriptType("Globals\\Other", assembly));
        }

        [Fact]
        public void ScriptWithMistakeFailsWithItsErrorAndNoAssembly()
        {
            const string code = "public class Broken { public int Count() { return \"three\"; } }";

            var result = NewCompilationService().Emit("Broken", code, References, OptimizationLevel.Release, out _);

            Assert.False(result.Success);
            Assert.Null(result.AssemblyData);
            var error = Assert.Single(result.DiagnosticInfos.Where(d => d.Severity == DiagnosticSeverity.Error));
            Assert.Equal("CS0029", error.Id);
            Assert.Equal("Code", error.CodeFile);
        }
    }
}
