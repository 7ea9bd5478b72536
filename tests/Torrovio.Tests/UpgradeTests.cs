using System;
using System.Runtime.Serialization;
using Torrovio.Core.AssemblyServices;
using Torrovio.Upgrade.Services;
using Xunit;

namespace Torrovio.Tests
{
    public class UpgradeTests
    {
        private static LegacySafeSerializationBinder CreateBinder() => new LegacySafeSerializationBinder(new AssemblyHelperService(null, null));

        [Fact]
        public void LegacyBinder_BindsFrameworkType()
        {
            Type type = CreateBinder().BindToType(typeof(Version).Assembly.FullName, typeof(Version).FullName);

            Assert.Equal(typeof(Version), type);
        }

        [Fact]
        public void LegacyBinder_BlocksThirdPartyAssembly()
        {
            Assert.Throws<SerializationException>(() => CreateBinder().BindToType("Evil.Payload, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "Evil.Payload.Gadget"));
        }

        [Fact]
        public void LegacyBinder_RejectsMissingAssemblyName()
        {
            Assert.Throws<ArgumentNullException>(() => CreateBinder().BindToType(" ", "System.Version"));
        }
    }
}
