using System;
using Torrovio.Brokers.Platform.DotNet;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The broker utilities of Torrovio.Brokers.Platform.DotNet: an object's id stays the same and resolves back to the object.
    /// </summary>
    public class BrokerPlatformTests
    {
        [Fact]
        public void ObjectIdResolvesBackToItsObject()
        {
            var control = new object();
            IntPtr id = Utilities.GetObjectIdForObject(control);

            Assert.NotEqual(IntPtr.Zero, id);
            Assert.Equal(id, Utilities.GetObjectIdForObject(control));
            Assert.Same(control, Utilities.GetObjectForObjectId((ulong)id.ToInt64()));
            Assert.Null(Utilities.GetObjectForObjectId(0));
        }

        // A translator's target name with a '*' names the assemblies whose whole name fits it, not every assembly that
        // holds the name somewhere.
        [Fact]
        public void TranslatorTargetWithWildcard_MatchesWholeAssemblyNamesOnly()
        {
            var assembly = typeof(Assert).Assembly; // xunit.assert

            Assert.True(new DotNetTranslator { TargetAssembly = "xunit.*" }.IsMatch(assembly));
            Assert.False(new DotNetTranslator { TargetAssembly = "unit*" }.IsMatch(assembly));
        }
    }
}
