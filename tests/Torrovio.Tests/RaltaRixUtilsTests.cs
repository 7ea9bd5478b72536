using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using RaltaRix;
using RaltaRix.ComponentModel;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixUtilsTests
    {
        private enum Colour
        {
            [Description("Light red")] Red,
            Green,
        }

        [Flags]
        private enum Access { None = 0, Read = 1, Write = 2, Execute = 4 }

        [Fact]
        public void AttributeHelperFindsTheFirstAttributeOfTheAskedType()
        {
            Assert.Equal("Light red", AttributeHelper.GetEnumAttribute<DescriptionAttribute>(Colour.Red).Description);
            Assert.Null(AttributeHelper.GetEnumAttribute<DescriptionAttribute>(Colour.Green));
            Assert.Null(AttributeHelper.GetAttribute<DescriptionAttribute>(null));
        }

        [Fact]
        public void SafeForEachLetsTheActionChangeTheSequence()
        {
            var items = new List<int> { 1, 2, 3 };
            items.ForEach(i => items.Remove(i), true);
            Assert.Empty(items);

            var again = new List<int> { 1, 2, 3 };
            Assert.Throws<InvalidOperationException>(() => ((IEnumerable<int>)again).ForEach(i => again.Remove(i), false));
        }

        [Fact]
        public void SplitCutsIntoPiecesOfAtMostTheSize()
        {
            var pieces = new[] { 1, 2, 3, 4, 5 }.Split(2).ToList();
            Assert.Equal(new[] { 2, 2, 1 }, pieces.Select(p => p.Length));
            Assert.Equal(5, pieces[2][0]);
            Assert.Throws<ArgumentOutOfRangeException>(() => new[] { 1 }.Split(0).ToList());
        }

        [Fact]
        public void RealExceptionIsUnwrappedFromReflection()
        {
            var inner = new FormatException("bad");
            Assert.Same(inner, new TargetInvocationException(new TargetInvocationException(inner)).GetRealException());
            var aggregate = new AggregateException(inner, new ArgumentException());
            Assert.Same(aggregate, aggregate.GetRealException());
        }

        private class Failing : System.ComponentModel.Component
        {
            public void Fail() { throw new FormatException("bad"); }
        }

        private class OtherThread : ISynchronizeInvoke
        {
            public bool InvokeRequired => true;
            public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
            public IAsyncResult BeginInvoke(Delegate method, object[] args) => throw new NotSupportedException();
            public object EndInvoke(IAsyncResult result) => throw new NotSupportedException();
        }

        [Fact]
        public void MarshalledCallOnAnUnsitedComponentRaisesTheMembersOwnException()
        {
            global::RaltaRix.DynamicMembers.Extensions.ExtensionHelper.Initialize(new global::Moq.Mock<global::Torrovio.Shared.IDIContainer>().Object);
            var ex = Record.Exception(() => SafeInvokeHelper.Invoke(new OtherThread(), new Failing(), typeof(Failing).GetMethod("Fail"), null));
            Assert.IsType<FormatException>(ex.GetRealException());
        }

        [Fact]
        public void SecureStringsKeepNullAndEmptyApart()
        {
            Assert.Null("".ToSecureString());
            Assert.Equal(0, "".ToSecureStringAllowEmpty().Length);
            Assert.Null(((string)null).ToSecureStringAllowEmpty());
            Assert.Equal("p@ss", "p@ss".ToSecureString().FromSecureString());
            Assert.Null(((System.Security.SecureString)null).FromSecureString());
        }

        [Fact]
        public void ServiceLookupThrowsOnlyWhenAsked()
        {
            var container = new ServiceContainer();
            Assert.Null(container.GetService<IComparer<int>>());
            Assert.Throws<ServiceNotAvailableException>(() => container.GetService<IComparer<int>>(true));
            container.AddService<IComparer<int>>(Comparer<int>.Default);
            Assert.Same(Comparer<int>.Default, container.GetService<IComparer<int>>(true));
        }

        [Fact]
        public void StringRulesCompareAndQuoteAsNamed()
        {
            Assert.True("ABC".EqualsIgnoreCase("abc"));
            Assert.False(((string)null).ContainsIgnoreCase("a"));
            Assert.Equal("x-y-X", "aby-X".Replace("AB", "x-", StringComparison.OrdinalIgnoreCase));
            Assert.Equal("\"C:\\a b\"", "C:\\a b".AddQuotes());
            Assert.Equal("\"C:\\a b\"", "\"C:\\a b\"".AddQuotes());
            Assert.Equal("C:\\a b", "  \"C:\\a b\" ".TrimAndRemoveQuotes());
            Assert.Equal("?a=1&b=x%20y", new Dictionary<string, string> { { "a", "1" }, { "b", "x y" } }.ToQueryString());
            Assert.False("<a>".IsValidXml(out string error));
            Assert.NotNull(error);
            Assert.Equal("a".To64BitHash(), "a".To64BitHash());
            Assert.NotEqual("a".To64BitHash(), "b".To64BitHash());
        }

        [Fact]
        public void FlagsAndTypeRules()
        {
            Assert.True((Access.Read | Access.Write).HasAnyFlag(Access.Write | Access.Execute));
            Assert.False(Access.Read.HasAnyFlag(Access.Execute));
            Assert.True((Access.Read | Access.Execute).GetFlags().SequenceEqual(new[] { Access.Read, Access.Execute }));
            Assert.Equal("Light red", Colour.Red.GetEnumDescription());

            Assert.True(typeof(int?).IsSimple());
            Assert.True(typeof(Uri).IsComplex());
            Assert.False(typeof(string).IsComplex());
            Assert.True(typeof(DateTime).IsStruct());
            Assert.Equal(0, typeof(int).GetDefaultValue());
            Assert.Null(typeof(string).GetDefaultValue());
            Assert.Equal(typeof(int), typeof(int[]).MakeByRefType().GetFundamentalType(true));
            Assert.Equal(typeof(int[]), typeof(int[]).MakeByRefType().GetFundamentalType(false));
        }

        [Fact]
        public void ExpandableFilePathKeepsItsFolder()
        {
            string temp = System.IO.Path.GetTempPath().TrimEnd(System.IO.Path.DirectorySeparatorChar);
            string file = System.IO.Path.Combine(temp, "data.xml");

            var path = new ExpandableFilePath(file);
            Assert.Equal(FolderType.None, path.Folder);
            path.Folder = ExpandableFilePath.GetFolderType(path.FilePath);
            Assert.Equal(FolderType.Temporary, path.Folder);

            string text = path.ToString();
            Assert.StartsWith("%Temporary%", text);
            ExpandableFilePath back = text;
            Assert.Equal(file, (string)back);
            Assert.Equal(FolderType.Temporary, back.Folder);
            Assert.True(ExpandableFilePath.Empty.IsEmpty);
            Assert.True(back != ExpandableFilePath.Empty);
            Assert.Equal("%Nowhere%\\x", ExpandableFilePath.ConvertFromFolderTypePath("%Nowhere%\\x"));
        }

        [Fact]
        public void FrameworkShimsBehaveAsTheLaterFramework()
        {
            Assert.Throws<ArgumentNullException>(() => ArgumentNullException.ThrowIfNull(null, "x"));
            Assert.Throws<ArgumentException>(() => ArgumentException.ThrowIfNullOrWhiteSpace(" "));
            int n = System.Security.Cryptography.RandomNumberGenerator.GetInt32(3, 5);
            Assert.InRange(n, 3, 4);
        }

        [Fact]
        public void MessageQueueConfigurationNeedsVendorAndConnection()
        {
            var configuration = new global::RaltaRix.Messaging.MessageQueueConfiguration { VendorType = "MSMQ" };
            Assert.False(configuration.IsValid);
            configuration.ConnectionString = @".\private$\queue";
            Assert.True(configuration.IsValid);
            Assert.Equal("MSMQ", TypeDescriptor.GetConverter(configuration).ConvertToString(configuration));
            Assert.Contains(TypeDescriptor.GetConverter(configuration).GetProperties(configuration).Cast<PropertyDescriptor>(), p => p.Name == "IsPublisher");
        }

        [Fact]
        public void BinaryFormatterSerializerRoundTripsThroughTheSerializerService()
        {
            var serializer = new global::RaltaRix.Serialization.BinaryFormatterSerializer(new Torrovio.Shared.Persistence.SerializerService());
            byte[] bytes = serializer.Serialize(new Version(1, 2, 3));
            var stream = new System.IO.MemoryStream(bytes);
            stream.Position = stream.Length;
            Assert.Equal(new Version(1, 2, 3), serializer.Deserialize<Version>(stream));
            Assert.Equal(new Version(1, 2, 3), serializer.Deserialize(bytes, typeof(Version)));
            Assert.Throws<ArgumentNullException>(() => { serializer.Serialize(null); });
        }

        [Fact]
        public void OleMessageFilterRetriesOnlyCallsRejectedForLater()
        {
            global::RaltaRix.Interop.External.Windows.IOleMessageFilter filter = new global::RaltaRix.Interop.External.Windows.OleMessageFilter();
            Assert.Equal(99, filter.RetryRejectedCall(IntPtr.Zero, 0, 2));
            Assert.Equal(-1, filter.RetryRejectedCall(IntPtr.Zero, 0, 1));
        }
            [Fact]
        public void DiagnosticTracesGoToTheHostsLoggerByLevelAndAreAnnounced()
        {
            var logger = new Moq.Mock<Torrovio.Shared.ILogger>();
            logger.Setup(l => l.LogLevels).Returns(new Dictionary<string, Torrovio.Shared.LogLevel> { ["Web"] = Torrovio.Shared.LogLevel.Warn });
            var announced = new List<global::RaltaRix.Diagnostics.LogMessageEventArgs>();
            EventHandler<global::RaltaRix.Diagnostics.LogMessageEventArgs> onLogged = (s, e) => { if (e.Message.StartsWith("diag-test")) announced.Add(e); };
            global::RaltaRix.Diagnostics.Diagnostic.MessageLogged += onLogged;
            global::RaltaRix.Diagnostics.Diagnostic.Logger = logger.Object;
            try
            {
                global::RaltaRix.Diagnostics.Diagnostic.TraceError("Web", "diag-test boom", "details");
                global::RaltaRix.Diagnostics.Diagnostic.TraceVerbose("Web", "diag-test step");

                logger.Verify(l => l.LogError("Web", "Web - diag-test boom, Verbose Message: details"));
                logger.Verify(l => l.LogDebug("Web", "Web - diag-test step"));
                Assert.Equal(new[] { "Error", "Verbose" }, announced.Select(a => a.MessageType.ToString()));
                Assert.Equal("Warning", global::RaltaRix.Diagnostics.Diagnostic.LogLevels["Web"].ToString());
            }
            finally
            {
                global::RaltaRix.Diagnostics.Diagnostic.Logger = null;
                global::RaltaRix.Diagnostics.Diagnostic.MessageLogged -= onLogged;
            }
            Assert.Empty(global::RaltaRix.Diagnostics.Diagnostic.LogLevels);
        }

        public class Sample
        {
            public string Name { get; set; }
        }

        [Fact]
        public void JsonHelperKeepsTheTypesOfWhatItSerializes()
        {
            var json = JsonHelper.Serialize(new List<object> { new Sample { Name = "x" }, "a" });
            var back = Assert.IsType<List<object>>(JsonHelper.Deserialize(json));
            Assert.Equal("x", Assert.IsType<Sample>(back[0]).Name);
            Assert.Equal(string.Empty, JsonHelper.Serialize(null));
            Assert.Null(JsonHelper.Deserialize<List<object>>(""));
        }

        public interface IGreeter
        {
            string Greet(string name);
        }

        public class Greeter
        {
            public string Greet(string name) => "Hello " + name;
            public string Greet(int times) => "Hello";
        }

        [Fact]
        public void InterfaceMethodIsFoundAmongOverloadsOfItsName()
        {
            Assert.True(ConvertHelper.CanConvert(typeof(Greeter), typeof(IGreeter)));
            Assert.True(global::Torrovio.Studio.UI.Editors.Utils.ConvertHelper.CanConvert(typeof(Greeter), typeof(IGreeter)));
        }

        [Fact]
        public void StateSavedDuringAManifestUpdateIsWrittenWhenTheUpdateEnds()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var scope = System.Security.Cryptography.DataProtectionScope.CurrentUser;
            var state = new Moq.Mock<global::RaltaRix.Serialization.ICustomSerialization>();
            state.Setup(s => s.Serialize(Moq.It.IsAny<System.Xml.XmlDocument>(), "Window", Moq.It.IsAny<IServiceProvider>()))
                .Returns((System.Xml.XmlDocument d, string n, IServiceProvider p) => { var e = d.CreateElement(n); e.SetAttribute("width", "640"); return e; });
            string width = null;
            var read = new Moq.Mock<global::RaltaRix.Serialization.ICustomSerialization>();
            read.Setup(s => s.Deserialize(Moq.It.IsAny<System.Xml.XPath.XPathNavigator>(), Moq.It.IsAny<IServiceProvider>()))
                .Callback((System.Xml.XPath.XPathNavigator n, IServiceProvider p) => width = n.GetAttribute("width", ""));
            try
            {
                var manifest = new global::RaltaRix.TypeManagement.SecureManifest(new ServiceContainer(), global::RaltaRix.TypeManagement.ManifestFile.Common, file, scope);
                manifest.BeginUpdate();
                manifest.SaveState("Window", state.Object);
                Assert.False(System.IO.File.Exists(file));
                manifest.EndUpdate();

                new global::RaltaRix.TypeManagement.SecureManifest(new ServiceContainer(), global::RaltaRix.TypeManagement.ManifestFile.Common, file, scope).LoadState("Window", read.Object);
                Assert.Equal("640", width);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }
    }
}
