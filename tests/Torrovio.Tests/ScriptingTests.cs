using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using RaltaRix.Script.Design.Expression;
using RaltaRix.Script.Expression;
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
    /// the assembly loader, its class found by its script id and run; a script with a mistake reported; and an
    /// expression made into a class by the expression code generator, compiled and evaluated.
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

        [Fact]
        public void ExpressionGeneratedCompiledAndEvaluated()
        {
            var identifiers = new[] { new ExpressionIdentifier("Price", typeof(double)), new ExpressionIdentifier("Quantity", typeof(double)), new ExpressionIdentifier("Customer", typeof(string)) };
            var source = new ExpressionCodeGenerator().GenerateExpressionSource("Price * Quantity > 100 && Customer != \"\"", identifiers, typeof(bool));

            var result = NewCompilationService().Emit("Expression1", source, References, OptimizationLevel.Release, out _);

            Assert.True(result.Success, string.Join(Environment.NewLine, result.DiagnosticInfos.Select(d => d.Message)));
            var type = System.Reflection.Assembly.Load(result.AssemblyData).GetType(ExpressionCodeGenerator.DEFAULT_EXPRESSION_CLASS_NAME);
            var expression = Activator.CreateInstance(type);
            Assert.Equal(string.Empty, type.GetProperty("Customer").GetValue(expression));
            type.GetProperty("Price").SetValue(expression, 12.5);
            type.GetProperty("Quantity").SetValue(expression, 10.0);
            type.GetProperty("Customer").SetValue(expression, "Ada");
            type.GetMethod(ExpressionNameHelper.METHOD_NAME).Invoke(expression, null);
            Assert.Equal(true, type.GetProperty(ExpressionNameHelper.RESULT_PROPERTY_NAME).GetValue(expression));
            Assert.Null(type.GetProperty(ExpressionNameHelper.RESULT_PROPERTY_NAME).SetMethod);
        }

        [Fact]
        public void ExpressionOverGenericAndOtherNamespaceTypesCompilesAndEvaluates()
        {
            var identifiers = new[] { new ExpressionIdentifier("Orders", typeof(System.Collections.Generic.List<int>)), new ExpressionIdentifier("Note", typeof(System.Text.StringBuilder)) };
            var source = new ExpressionCodeGenerator().GenerateExpressionSource("Orders.Count > 2 && Note.Length > 0", identifiers, typeof(bool));

            var result = NewCompilationService().Emit("Expression3", source, References, OptimizationLevel.Release, out _);

            Assert.True(result.Success, string.Join(Environment.NewLine, result.DiagnosticInfos.Select(d => d.Message)));
            var type = System.Reflection.Assembly.Load(result.AssemblyData).GetType(ExpressionCodeGenerator.DEFAULT_EXPRESSION_CLASS_NAME);
            var expression = Activator.CreateInstance(type);
            type.GetProperty("Orders").SetValue(expression, new System.Collections.Generic.List<int> { 4, 5, 6 });
            type.GetProperty("Note").SetValue(expression, new System.Text.StringBuilder("rush"));
            type.GetMethod(ExpressionNameHelper.METHOD_NAME).Invoke(expression, null);
            Assert.Equal(true, type.GetProperty(ExpressionNameHelper.RESULT_PROPERTY_NAME).GetValue(expression));
        }

        [Fact]
        public void BooleanExpressionFindsItsIdentifiersKeepsTheirTypesAndEvaluates()
        {
            var expression = new BooleanExpression { Expression = "Price * Quantity > Limit && Customer.Length > 0 && Price > 1" };

            Assert.Equal(new[] { "Price", "Quantity", "Limit", "Customer" }, expression.Identifiers.Select(i => i.ID));
            Assert.All(expression.Identifiers, i => Assert.Equal(typeof(bool), i.Type));
            foreach (var identifier in expression.Identifiers)
            {
                identifier.DataType = identifier.ID == "Customer" ? ExpressionDataType.String : ExpressionDataType.Numeric;
            }
            expression.Expression = "Price * Quantity > 100 && Customer.Length > 0";
            Assert.Equal(new[] { "Price", "Quantity", "Customer" }, expression.Identifiers.Select(i => i.ID));
            Assert.Equal(ExpressionDataType.Numeric, expression.Identifiers[0].DataType);

            var source = new ExpressionCodeGenerator().GenerateExpressionSource(expression.Expression, expression.GetIdentifiers(expression.Expression), expression.ResultType);
            var result = NewCompilationService().Emit("Expression2", source, References, OptimizationLevel.Release, out _);
            Assert.True(result.Success, string.Join(Environment.NewLine, result.DiagnosticInfos.Select(d => d.Message)));
            var type = System.Reflection.Assembly.Load(result.AssemblyData).GetType(ExpressionCodeGenerator.DEFAULT_EXPRESSION_CLASS_NAME);
            var instance = Activator.CreateInstance(type);
            type.GetProperty("Price").SetValue(instance, 12.5);
            type.GetProperty("Quantity").SetValue(instance, 4.0);
            type.GetProperty("Customer").SetValue(instance, "Ada");
            type.GetMethod(ExpressionNameHelper.METHOD_NAME).Invoke(instance, null);
            Assert.Equal(false, type.GetProperty(ExpressionNameHelper.RESULT_PROPERTY_NAME).GetValue(instance));
        }

        [Fact]
        public void DeployedScriptWithoutNamespaceCompilesWhenItsIdStartsWithADigit()
        {
            var tree = Microsoft.CodeAnalysis.CSharp.CSharpSyntaxTree.ParseText("public class Script4 { public int Run() { return 4; } }");
            var deployed = new Torrovio.Scripting.Design.Services.DeploymentSyntaxService(mContainer.GetInstance<ILogger>())
                .ApplyDeploymentSyntax("12c05b34-c40a-435d-9024-c052ecc4c51e", "Script4.cs", tree);

            var result = NewCompilationService().Emit("Script4", deployed.ToString(), References, OptimizationLevel.Release, out _);

            Assert.True(result.Success, string.Join(Environment.NewLine, result.DiagnosticInfos.Select(d => d.Message)));
        }

        private class Numbers : System.Collections.Generic.List<int> { }

        [Fact]
        public void LinqItemTypeIsWhatADictionaryOrADerivedListEnumerates()
        {
            var linq = new LinqCompatibilityService();

            Assert.True(linq.IsLinqCompatible(typeof(System.Collections.Generic.Dictionary<string, int>), out _, out var itemType));
            Assert.Equal(typeof(System.Collections.Generic.KeyValuePair<string, int>), itemType);
            Assert.True(linq.IsLinqCompatible(typeof(Numbers), out _, out itemType));
            Assert.Equal(typeof(int), itemType);
        }

        [Theory]
        [InlineData(typeof(System.Collections.Generic.KeyValuePair<string, int>))]
        [InlineData(typeof(Environment.SpecialFolder))]
        public void IndexQueryOverAGenericOrNestedElementTypeIsValidSource(Type element)
        {
            var code = new Torrovio.Scripting.MethodInfos.LinqIndexMethodInfo("ElementAt", typeof(System.Collections.Generic.IEnumerable<>).MakeGenericType(element), element, null).GetScriptCode("index");

            Assert.Empty(Microsoft.CodeAnalysis.CSharp.CSharpSyntaxTree.ParseText(code).GetDiagnostics());
        }

        [Fact]
        public void PrettyPrintKeepsAnEscapedBackslashBeforeAUnicodeLikeSequence()
        {
            var validator = new Torrovio.Scripting.Design.Validators.JsonScriptValidator(null, mContainer.GetInstance<ILogger>());

            var pretty = validator.PrettyPrint(@"{""pattern"":""[\\u0041-\\u005A]""}", out _);

            Assert.Contains(@"""[\\u0041-\\u005A]""", pretty);
        }
    }
}
